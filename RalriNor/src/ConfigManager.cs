namespace RalriNor
{
	using System;
	using System.Configuration;
	using System.Windows.Forms;
	using System.Collections;
  using System.Data;
  using System.Drawing;
  
  	public class ConfigManagerKeyValue {
  		private string pstrKey;
  		private object pobjValue;
  		
  		public ConfigManagerKeyValue(String Key, Object Value) {
  			pstrKey=Key;
  			pobjValue=Value;
  		}
  		
  		public string Key {
  			get { 
  				return pstrKey;
  			} set {
  				pstrKey = value;
  			}
  		}
  		
  		public object Value {
  			get {
  				return pobjValue;
  			} set {
  				pobjValue = value;
  			}
  		}
  	}
  
    /// <summary>
    /// Keeps settings as key/value rows in one DataTable read from and written back to an XML file;
    /// every add rewrites the whole file.
    /// </summary>
    public class ConfigManager
    {
		string pstrFilename;
        DataSet dsDataSet;
        DataView dvDataView;

    	public ConfigManager(string Filename)
		{
			pstrFilename = Filename;
            initObjects();
            
		}
		
		/// <summary>
		/// Minimal-Konstruktor
		/// 
		/// Datei wird im Anwendunspfad erwartet
		/// </summary>
		public ConfigManager()
		{
			// With no file name given, the file sits in the program's base directory, which
			// already ends with a separator.
			pstrFilename = "application.config";
			AppDomain CurDir = AppDomain.CurrentDomain;
			pstrFilename = CurDir.BaseDirectory + pstrFilename;
			initObjects();
		}
		
		// ------------------------------------------------------------------------------------
		private void initObjects() {
			initDataSource();
		}
		
		/// <summary>
		/// Daten aus Datei lesen...
		/// </summary>
		private void initDataSource() {
			dsDataSet = new DataSet();
			try
			{
				// Any read failure, including a missing file or a file with no table, falls
				// through to building an empty table and writing it out.
				dsDataSet.ReadXml(pstrFilename);
				dvDataView = dsDataSet.Tables[0].DefaultView;
				dvDataView.AllowEdit = true;
				dvDataView.AllowDelete = true;
				dvDataView.AllowNew = true;
			}
			catch(Exception)
			{
				// Datei nicht gefunden, oder andere Fehler beim Einlesen(wurde gelangwelt oder einfach manipuliert ;-)
				dsDataSet.Tables.Add(createDataTable());
				dsDataSet.DataSetName = "Application";
				
				try {
					// The view is set up before the new file is written, so lookups work on the
					// empty table even if saving fails.
					dvDataView = dsDataSet.Tables[0].DefaultView;
					dvDataView.AllowEdit = true;
					dvDataView.AllowDelete = true;
					dvDataView.AllowNew = true;
					saveData();
				} catch (Exception z) {
					MessageBox.Show(z.Message);
				}
			}

		}

		/// <summary>
		/// Holt einen Wert aus der Datei
		/// </summary>
		/// <param name="KeyName">Der Schlüssel des Wertes der geholt werden soll</param>
		/// <param name="Default">Standardwert falls nicht in der Datei enthalten</param>
		/// <returns>Der Wert zum Key oder der Standardwert</returns>
		public object GetValue(String KeyName, Object Default) {
			// The shared view's RowFilter is changed by every lookup, so filter and read must not
			// interleave between threads.
			lock(this) {
				object objRet = Default;
				// Suchstring setzen
				dvDataView.RowFilter = "key='" + escapeFilterValue(KeyName) + "'";
				// gibt es einen Datensatz? 
				if (dvDataView.Count != 0) {
					// Wert auslesen
					DataRowView drv;
					drv = dvDataView[0];
					objRet = drv["value"];
				} else {
					// wenn nicht dann den Defaultwert zurückgeben....
					AddValue(KeyName, Default);
				}
				return objRet;
			}
		}

        public void LoadWindowPos(Form form, bool OnlyPos) {
            // Maximized forms keep their last saved normal bounds; only the flag is restored.
            if (this.GetString(form.Name+"Maximized")=="1")
                form.WindowState = FormWindowState.Maximized;
            else
            {
                // Missing or non-numeric entries read as "" and make Convert throw, which leaves
                // the form where it was.
                try
                {
                    int Left = Convert.ToInt32(this.GetString(form.Name+"x"));
                    int Top = Convert.ToInt32(this.GetString(form.Name+"y"));
                            
                    int Width = Convert.ToInt32(this.GetString(form.Name+"w"));
                    int Height = Convert.ToInt32(this.GetString(form.Name+"h"));

                    form.Location = new Point(Left, Top);

                    if (!OnlyPos) form.Size = new Size(Width, Height);
                }
                catch (Exception)
                {

                }
            }
        }

        public void SaveWindowPos(Form form)
        {
            if (form.WindowState == FormWindowState.Maximized)
                this.UpdateValue(form.Name+"Maximized", "1");
            else
            {
                // Position and size are saved only in the normal state, since a maximized form's
                // bounds are the screen's.
                this.UpdateValue(form.Name+"Maximized", "0");
                this.UpdateValue(form.Name+"x", form.Location.X);
                this.UpdateValue(form.Name+"y", form.Location.Y);
                this.UpdateValue(form.Name+"w", form.Size.Width);
                this.UpdateValue(form.Name+"h", form.Size.Height);
                    
            }
        }

		public string GetString(String KeyName) {
			return GetValue(KeyName, "").ToString();
		}
		public string GetString(String KeyName, string Default) {
			return GetValue(KeyName, Default).ToString();
		}

		public int GetInt(String KeyName, int Default) {
			try{
				// A stored value that isn't a number returns 0, not the given default.
				return Convert.ToInt32(GetValue(KeyName, (Object) Default));
			} catch (Exception) {
				return 0;
			}
		}

		public bool GetBool(String KeyName, bool Default) {
			// Booleans are stored as 1 or 0, so any other number reads as false.
			return Convert.ToInt32(GetValue(KeyName, (Object) (Default?1:0))) == 1;
		}

		public void UpdateBool(String KeyName, bool b) {
			UpdateValue(KeyName, (Object) (b?1:0));
		}

		/// <summary>
        /// Gibt alle gespeicherten Configurationswerte als ArrayList zurück
        /// </summary>
		public ArrayList GetValues() {
			ArrayList arl = new ArrayList();
			try {
				// Clears the filter left by earlier lookups so every row is listed.
				dvDataView.RowFilter = "";

				foreach(DataRowView drv in dvDataView) {
					arl.Add(new ConfigManagerKeyValue((string) drv["key"], drv["value"]));
				}
			} catch {
			}
			return arl;
		}
		
		/// <summary>
		/// Fügt einen Schlüssel mit Wert der Datei hinzu
		/// </summary>
		/// <param name="KeyName">Der Name des Schlüssels</param>
		/// <param name="Value">Der Wert der hinzugefügt werden soll</param>
		/// <returns></returns>
		public bool AddValue(String KeyName, Object Value) {
			try {
				dvDataView.RowFilter = "key='" + escapeFilterValue(KeyName) + "'";
				// An existing key is left untouched and false is returned; UpdateValue removes it
				// first for that reason.
				if (dvDataView.Count==0) {
					DataRowView drv = dvDataView.AddNew();
					drv["key"] = KeyName;
					drv["value"] = Value;
					drv.EndEdit();
					saveData();
					return true;
				} else {
					return false;
				}
			} catch(Exception z) {
				MessageBox.Show(z.Message);
				return false;
			}
		}
		
		
		/// <summary>
		/// Löscht einen Schlüssel in der Datei
		/// </summary>
		/// <param name="KeyName">Name des zu löschenden Schlüssels</param>
		/// <returns></returns>
		public bool RemoveValue(String KeyName) {
				dvDataView.RowFilter = "key='" + escapeFilterValue(KeyName) + "'";
			if (dvDataView.Count != 0) {
				DataRowView drv = dvDataView[0];
				// The deletion is not written to the file until the next saveData call, which
				// UpdateValue's AddValue makes.
				drv.Delete();
				return true;
			} else {
				return false;
			}
		}
		
		/// <summary>
		/// Update eines Wertes
		/// </summary>
		/// <param name="KeyName">Name des Wertes der aktualisiert werden soll</param>
		/// <param name="Value">Der Wert der aktualisiert werden soll</param>
		public bool UpdateValue(String KeyName, Object Value) {
			// erstmal den Key entfernen
			RemoveValue(KeyName);
			// und den Wert mit neuem Inhalt hinzufügen
			return AddValue(KeyName, Value);
		}
		
		// ------------------------------------------------------------------------------------
		// Hilfsfunktionen
		
		/// <summary>
		/// Maskiert Hochkommas für den RowFilter
		/// </summary>
		private static string escapeFilterValue(string Value) {
			// Doubling single quotes keeps a key like O'Neil from ending the filter literal early.
			return Value == null ? Value : Value.Replace("'", "''");
		}

		/// <summary>
		/// Schreibt den Dataset zurück in die Datei
		/// </summary>
		private void saveData() {
			dsDataSet.WriteXml(pstrFilename);
		}

		/// <summary>
		/// Erstellt die benötigte Datenstruktur
		/// </summary>
		/// <returns>DataTable mit der benötigten Struktur</returns>
		private DataTable createDataTable() {
			DataTable dt = new DataTable();
			dt.TableName = "Configuration";
			dt.Columns.Add("key", typeof(string));
			// Values are held as strings, so numbers and booleans come back as text and are
			// converted on read.
			dt.Columns.Add("value", typeof(string));
			return dt;
		}

		// ------------------------------------------------------------------------------------
		// Properties

		/// <summary>
		/// Name der hier verwendeten Config-Datei
		/// </summary>
		public string Filename {
			get { 
				return pstrFilename;
			}
		}
	}
}
