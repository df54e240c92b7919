/*
 * Shows the photo folders recorded in the GetPhotos view as a checkable tree and moves the photos
 * of the checked folders into a chosen destination folder, keeping each photo's PhotoPath column
 * in step with the move. On load, UpdateTreeView reads each distinct folder. MakeFileList attaches
 * the files that still exist on disk, and PlaceNode or BuildNode hang the node under its ancestor
 * folders, creating ancestor nodes as needed. Every check change recomputes the shared TotalSize
 * and the size label. The Move button collects the checked nodes, sizes the progress bar from
 * their file counts and calls MoveFiles once per node. SetCfg has to be called before the form
 * loads, because loading and closing both read m_cfg.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;
using RalriNor;


namespace ShotKeeper
{
	/// <summary>
	/// Cancel carries DialogResult.Cancel, and the Move handler clicks it in code to end the dialog
	/// once the move has run.
	/// </summary>
	public class MoveFilesDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Button button_cancel;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.CheckBox checkBox_rekursiv;
		private System.Windows.Forms.Button button_browse;
		private System.Windows.Forms.Button button_move;
		private System.Windows.Forms.TextBox textBox_destpath;
		private System.Windows.Forms.ProgressBar progressBar1;
		private ConfigManager m_cfg;
		private System.Windows.Forms.Label label_size;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		/// <summary>
		/// Byte total of the checked nodes' existing files; reset to zero and summed again on every
		/// AfterCheck.
		/// </summary>
		private long TotalSize;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MoveFilesDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.button_browse = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.checkBox_rekursiv = new System.Windows.Forms.CheckBox();
			this.textBox_destpath = new System.Windows.Forms.TextBox();
			this.button_move = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label_size = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.treeView1.CheckBoxes = true;
			this.treeView1.ImageIndex = -1;
			this.treeView1.Location = new System.Drawing.Point(8, 48);
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(448, 200);
			this.treeView1.TabIndex = 0;
			this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
			// 
			// button_browse
			// 
			this.button_browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_browse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_browse.Location = new System.Drawing.Point(384, 22);
			this.button_browse.Name = "button_browse";
			this.button_browse.Size = new System.Drawing.Size(72, 24);
			this.button_browse.TabIndex = 1;
			this.button_browse.Text = "Browse";
			this.button_browse.Click += new System.EventHandler(this.button_browse_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_cancel.Location = new System.Drawing.Point(400, 343);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(72, 24);
			this.button_cancel.TabIndex = 2;
			this.button_cancel.Text = "Cancel";
			// 
			// checkBox_rekursiv
			// 
			this.checkBox_rekursiv.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBox_rekursiv.Location = new System.Drawing.Point(8, 24);
			this.checkBox_rekursiv.Name = "checkBox_rekursiv";
			this.checkBox_rekursiv.Size = new System.Drawing.Size(136, 16);
			this.checkBox_rekursiv.TabIndex = 3;
			this.checkBox_rekursiv.Text = "Check folders recursive";
			// 
			// textBox_destpath
			// 
			this.textBox_destpath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_destpath.Location = new System.Drawing.Point(8, 24);
			this.textBox_destpath.Name = "textBox_destpath";
			this.textBox_destpath.Size = new System.Drawing.Size(368, 20);
			this.textBox_destpath.TabIndex = 4;
			this.textBox_destpath.Text = "";
			// 
			// button_move
			// 
			this.button_move.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_move.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_move.Location = new System.Drawing.Point(320, 344);
			this.button_move.Name = "button_move";
			this.button_move.Size = new System.Drawing.Size(72, 23);
			this.button_move.TabIndex = 5;
			this.button_move.Text = "Move";
			this.button_move.Click += new System.EventHandler(this.button_move_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(8, 344);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(304, 23);
			this.progressBar1.TabIndex = 7;
			// 
			// label_size
			// 
			this.label_size.Location = new System.Drawing.Point(176, 24);
			this.label_size.Name = "label_size";
			this.label_size.Size = new System.Drawing.Size(264, 16);
			this.label_size.TabIndex = 8;
			this.label_size.Text = "Size of selected files:";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.groupBox1.Controls.Add(this.label_size);
			this.groupBox1.Controls.Add(this.checkBox_rekursiv);
			this.groupBox1.Controls.Add(this.treeView1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(464, 256);
			this.groupBox1.TabIndex = 9;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Select files to copy";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.textBox_destpath);
			this.groupBox2.Controls.Add(this.button_browse);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(8, 272);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(464, 56);
			this.groupBox2.TabIndex = 10;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Destination folder";
			// 
			// MoveFilesDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 379);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.button_move);
			this.Controls.Add(this.button_cancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(488, 408);
			this.Name = "MoveFilesDlg";
			this.ShowInTaskbar = false;
			this.Text = "MoveFilesDlg";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MoveFilesDlg_Closing);
			this.Load += new System.EventHandler(this.MoveFilesDlg_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}


		//############################################################################################

		private void MoveFilesDlg_Load(object sender, System.EventArgs e)
		{
			// Saved settings are applied before the tree is built, so the recursive option is
			// already in force for the first user check.
			m_cfg.LoadWindowPos(this, false);
			checkBox_rekursiv.Checked = m_cfg.GetBool("MoveSelectRecursive", false);
			textBox_destpath.Text = m_cfg.GetString("MoveDestinationFolder", "");

			UpdateTreeView();
		}

		private void MoveFilesDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_cfg.SaveWindowPos(this);
		}

		void UpdateTreeView()
		{
			DBUtils db = new DBUtils(m_cfg);

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				treeView1.BeginUpdate();
				db.Connect();
				OleDbDataReader dr = db.OpenSql("SELECT DISTINCT PhotoPath FROM GetPhotos ORDER BY PhotoPath");
				while(dr.Read())
				{
					String path;
					DirectoryInfo dinfo;
					path = dr.GetString(0);

					// setup node for current path
					TreeNode tn = new TreeNode();
					NodeInfo ni = new NodeInfo();
					ni.Path = path;
					// Example: "C:\Photos\2004" has the parent "C:\Photos", which is not the root,
					// so the else branch skips the separator and gives "2004". For "C:\Photos" the
					// parent "C:\" is the root, which already ends in a separator, so no extra
					// character is skipped. A path with no parent, such as "C:\", keeps itself as
					// DirName and leaves ParentDir null.
					dinfo = Directory.GetParent(path);
					if(dinfo == null)
					{
						ni.DirName = path;
					}
					else
					{
						ni.ParentDir = dinfo.FullName;
						if(ni.ParentDir == Directory.GetDirectoryRoot(ni.Path))
						{
							ni.DirName = path.Substring(dinfo.FullName.Length, path.Length - dinfo.FullName.Length);
							ni.DirName = ni.DirName.Trim('\\');
						}
						else
							ni.DirName = path.Substring(dinfo.FullName.Length+1, path.Length - dinfo.FullName.Length-1);
					}

					// create file list and attach filelist to node
					MakeFileList(ref ni);

					tn.Text = ni.DirName + ni.ContentSize();
					tn.Tag = ni;

					// place node
					if(!PlaceNode(treeView1.Nodes, ref tn))
					{
						// No existing branch fits, so parent nodes are wrapped around the new node
						// one level at a time until the wrapper's path is the drive root, and that
						// whole chain becomes a new top-level node.
						bool done=false;
						TreeNode temp=tn;
						while(!done)
						{
							temp=BuildNode(temp);
							NodeInfo ti=(NodeInfo)temp.Tag;
							string tp=Directory.GetDirectoryRoot(ni.Path);
							if(ti.Path==tp)
							{
								treeView1.Nodes.Add(temp);
								done=true;
							}
						}
					}
				}
				db.Close();
				treeView1.EndUpdate();
			}

			catch(Exception ex)
			{
				// Closing and EndUpdate are repeated here so the tree is not left frozen after a
				// failed read; the folders read so far stay in the tree.
				db.Close();
				treeView1.EndUpdate();
				MessageBox.Show(this, "Failed to read the folders: "+ex.Message, "Move Files Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			Cursor.Current = Cursors.Default;
		}


		/// <summary>
		/// Returns a new node for the parent folder with tn as its only child, or tn itself when tn
		/// has no ParentDir. Nodes made here get no file list, so their Size is 0 and their text
		/// shows no size. For a drive root, ParentDir is set equal to Path, and MoveFiles uses that
		/// to recognise such a node.
		/// </summary>
		TreeNode BuildNode(TreeNode tn)
		{
			// get tag from node
			// get parent of path from node
			// setup new node for parent path
			NodeInfo ni;
			ni=(NodeInfo)tn.Tag;
			if(ni.ParentDir!=null)
			{
				DirectoryInfo dinfo = new DirectoryInfo(ni.ParentDir);
				if(dinfo==null)
					return tn;
				TreeNode tn2 = new TreeNode();

				NodeInfo ni2 = new NodeInfo();
				ni2.Path = ni.ParentDir;
				DirectoryInfo dinfo2 = Directory.GetParent(ni2.Path);
				if(dinfo2 == null)
				{
					ni2.ParentDir=ni2.Path;
					ni2.DirName = ni2.Path;
				}
				else
				{
					ni2.ParentDir=dinfo2.FullName;
					// For a parent below the root this keeps a leading separator, e.g. "\2004" for
					// "C:\Photos\2004"; MoveFiles trims it when building the destination path.
					ni2.DirName = ni2.Path.Substring(ni2.ParentDir.Length, ni2.Path.Length - ni2.ParentDir.Length);
				}
				tn2.Tag = ni2;

				// add node as subnode
				tn2.Nodes.Add(tn);

				// set nodename
				if(Directory.GetDirectoryRoot(ni2.Path) == ni2.ParentDir)
				{
					if(Directory.GetDirectoryRoot(ni2.ParentDir) == ni2.Path)
					{
						tn2.Text = ni2.Path;
					}
					else
					{
						tn2.Text = dinfo.FullName.Substring(dinfo.Parent.FullName.Length, dinfo.FullName.Length - dinfo.Parent.FullName.Length);
					}
				}
				else
				{
					tn2.Text = dinfo.FullName.Substring(dinfo.Parent.FullName.Length+1, dinfo.FullName.Length - dinfo.Parent.FullName.Length-1);
				}
				return tn2;
			}
			else
			{
				return tn;
			}
		}


		/// <summary>
		/// Searches existing nodes from last to first, children before their parent, so the deepest
		/// match wins. The rows are read sorted by path, so the newest branch is the last one.
		/// Returns false as soon as the last top-level node is not the new node's parent folder or
		/// one above it, and the caller then builds a new branch.
		/// </summary>
		bool PlaceNode(TreeNodeCollection tnc, ref TreeNode tn)
		{
			// Each pass of this loop ends in a return, so at each level only the last node and,
			// before it, that node's own children are ever examined.
			for(int i = tnc.Count - 1; i > -1; i--)
			{
				if(PlaceNode(tnc[i].Nodes, ref tn))
				{
					return true;
				}
				NodeInfo ti=(NodeInfo)tnc[i].Tag;
				NodeInfo tj=(NodeInfo)tn.Tag;
				string s = tj.ParentDir;
				if(s==null)
				{
					return false;
				}
				// A prefix test up to a separator, so a sibling "ab" is not taken for "a". Once it
				// passes, missing intermediate nodes are built with BuildNode until one has this
				// node's path as its parent.
				if((s + Path.DirectorySeparatorChar).StartsWith(ti.Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
				{
					bool done=false;
					TreeNode temp=tn;
					while(!done)
					{
						NodeInfo tk=(NodeInfo)temp.Tag;
						string s2=((NodeInfo)tnc[i].Tag).Path;
						if(tk.ParentDir==s2)
						{
							tnc[i].Nodes.Add(temp);
							done=true;
							return true;
						}
						temp=BuildNode(temp);
					}
					return true;
				}
				else
				{
					return false;
				}
			}
			return false;
		}


		bool Drill(TreeNodeCollection tnc, ref TreeNode tn)
		{
			string temppath1, temppath2;
			NodeInfo ni=null;
			NodeInfo nj=null;
			temppath1=temppath2=null;

			for(int i = tnc.Count - 1; i > -1; i--)
			{
				if(Drill(tnc[i].Nodes, ref tn))
				{
					return true;
				}
				ni=(NodeInfo)tn.Tag;
				nj=(NodeInfo)tnc[i].Tag;
				temppath1=ni.Path;
				temppath2=nj.Path + "\\";
				if(temppath1.IndexOf( temppath2) != -1)
				{
					string s = temppath1;
					string[] parts = s.Split('\\');
					string antmp = parts[0]+"\\";
					tn.Text = parts[parts.Length-1] + ni.ContentSize();
					ni.DirName = parts[parts.Length-1];

					int pi;

					for(pi=1; pi < parts.Length; pi++)
					{
						if(temppath2.IndexOf( antmp ) != -1)
							antmp+=parts[pi]+"\\";
						else
						{
							TreeNode tnAddNode = new TreeNode();
							NodeInfo niAdd = new NodeInfo();
							niAdd.DirName = parts[pi-1];
							niAdd.Path=antmp.Substring(0, antmp.Length-1);
							MakeFileList(ref niAdd);
							tnAddNode.Text = niAdd.DirName + niAdd.ContentSize();
							tnAddNode.Tag=niAdd;

							// add chwalks
							TreeNode walkin_node=tnAddNode;
							int pj;
							for(pj=pi; pj<parts.Length-1; pj++)
							{
								walkin_node.Nodes.Add(new TreeNode());
								NodeInfo chwalktag=(NodeInfo)walkin_node.Tag;
								chwalktag.DirName = parts[pj];
								chwalktag.Path += ("\\"+parts[pj]);
								MakeFileList(ref chwalktag);
								walkin_node.Nodes[0].Text = parts[pj] + chwalktag.ContentSize();
								walkin_node.Nodes[0].Tag = chwalktag;
								walkin_node = walkin_node.Nodes[0];
							}

							walkin_node.Nodes.Add(tn);
							tnc[i].Nodes.Add(tnAddNode);
							return true;
						}
					}
					tnc[i].Nodes.Add(tn);
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Looks up the files recorded for ni.Path over its own connection and keeps only those
		/// found on disk, so FileCount and Size describe existing files only. Each node lists just
		/// its own folder, so a checked parent and a checked child never share files.
		/// </summary>
		void MakeFileList(ref NodeInfo ni)
		{
			DBUtils db = new DBUtils(m_cfg);

			db.Connect();
			OleDbDataReader dr = db.OpenSql("SELECT PhotoFilename, ID FROM GetPhotos WHERE PhotoPath='" + DBUtils.SecureSqlString(ni.Path) + "'");
			while(dr.Read())
			{
				string fullpath;
				fullpath = ni.Path + "\\" + dr.GetString(0);
				FileInfo fi = new FileInfo(fullpath);
				if(fi.Exists)
				{
					// The row ID is kept with the file so MoveFiles can update exactly that row.
					ni.AddFile(fullpath, dr.GetInt32(1));
					ni.Size += fi.Length;
				}
			}
			db.Close();
		}


		//################################################################################

		private void button_move_Click(object sender, System.EventArgs e)
		{
			ArrayList nodes = new ArrayList();
			int FileCount = 0;

			// Nothing is saved or moved unless the destination folder already exists.
			if(Directory.Exists(textBox_destpath.Text))
			{
				// store workflow parameters first
				m_cfg.UpdateBool("MoveSelectRecursive", checkBox_rekursiv.Checked);
				m_cfg.UpdateValue("MoveDestinationFolder", textBox_destpath.Text);

				Cursor.Current = Cursors.WaitCursor;

				// get all checked nodes
				foreach(TreeNode tn in treeView1.Nodes)
				{
					// The collection is depth-first with a parent before its children, so nested
					// checked folders are moved parent first.
					FindCheckedItems(ref nodes, tn, ref FileCount);
				}

				System.Diagnostics.Trace.WriteLine("Number of checked nodes: " + nodes.Count);
				System.Diagnostics.Trace.WriteLine("Number of selected files: " + FileCount);

				// set maximum value of progressbar
				progressBar1.Maximum = FileCount;

				// An exception ends the whole run, and any checked nodes not yet reached are left
				// unmoved.
				try
				{
					foreach(TreeNode tn in nodes)
					{
						MoveFiles(tn);
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(this, "Failed to move the files: "+ex.Message, "Move Files Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
	
				Cursor.Current = Cursors.Default;
				// Clicking Cancel in code sets DialogResult.Cancel, which closes the dialog
				// whether or not the move succeeded.
				button_cancel.PerformClick();
			}
			else
			{
				MessageBox.Show(this, "The destination folder is invalid, please select a valid one");
			}
		}

		// search for nodes that are checked and places the nodes into the given list
		// and adds the count of files contained in the node and adds it to the given FileCount
		void FindCheckedItems(ref ArrayList list, TreeNode tn, ref int FileCount)
		{
			if(tn.Checked)
			{
				NodeInfo ni;
				ni=(NodeInfo)tn.Tag;
				FileCount += ni.FileCount;
				list.Add(tn);
			}

			foreach(TreeNode ctn in tn.Nodes)
			{
				FindCheckedItems(ref list, ctn, ref FileCount);
			}
		}

		// accumulates the size of all checked nodes
		void FindCheckedItems(TreeNode tn)
		{
			if(tn.Checked)
			{
				NodeInfo ni;
				ni=(NodeInfo)tn.Tag;
				TotalSize += ni.Size;
			}

			foreach(TreeNode ctn in tn.Nodes)
			{
				FindCheckedItems(ctn);
			}
		}


		/// <summary>
		/// Moves the files of one node. The target subpath is built from this node's name plus the
		/// names of every consecutively checked ancestor, so a checked chain is mirrored under the
		/// destination root. Example: with "C:\", "Photos" and "2004" all checked and a destination
		/// of "D:\Backup\", the node "2004" goes to "D:\Backup\C\Photos\2004". If only "2004" is
		/// checked, it goes to "D:\Backup\2004".
		/// </summary>
		void MoveFiles(TreeNode t)
		{
			TreeNode tn = t.Parent;
			NodeInfo ni=null;
			NodeInfo ti=(NodeInfo)t.Tag;
			string DestPath, DestRoot;
			DBUtils db;

			// setup local subpath first
			if(ti.ParentDir==ti.Path)
			{
				DestPath="";
			}
			else if(ti.ParentDir==null)
			{
				DestPath="\\"+ti.DirName.Trim('\\').Trim(':');
			}
			else
			{
				DestPath="\\"+ti.DirName;
			}
			DestRoot = textBox_destpath.Text;

			db = new DBUtils(m_cfg);
			DBUtils dbsec = new DBUtils(m_cfg);

			// walk the tree upwards to create subpath
			if(tn!=null)
			{
				// The walk stops at the first unchecked ancestor or at the top of the tree. The
				// trims drop the leading separators of BuildNode names and the colon of a drive
				// name.
				while(tn.Checked)
				{
					ni=(NodeInfo)tn.Tag;
					DestPath = "\\"+ni.DirName.Trim('\\').Trim(':') + DestPath;
					tn = tn.Parent;
					if(tn==null)
						break;
				}
			}

			// A trailing separator is dropped so the joined path does not carry two in a row.
			if(DestRoot[DestRoot.Length-1]=='\\')
				DestRoot = DestRoot.Substring(0, DestRoot.Length-1);

			DestPath = DestRoot + DestPath;
			// The catalogue gets the folder in the system's form, without doubled separators.
			DestPath = Path.GetFullPath(DestPath.Replace('\\', Path.DirectorySeparatorChar));

			// if destpath doesn't exist -> create it
			if(!Directory.Exists(DestPath))
				Directory.CreateDirectory(DestPath);

			PicInfo[] PicFiles = ti.GetFiles();
			// Connected only now, so a folder that can't be made leaves no connection open.
			db.Connect();

			// move files subpath and update database
			for(int i=0; i<PicFiles.Length; i++)
			{
				// A file is skipped when it has already left its source or when a file of the same
				// name sits at the destination, so existing files are never overwritten.
				if( File.Exists(PicFiles[i].path)
					&&
					!File.Exists(DestPath+"\\"+PicFiles[i].filename))
				{
					// The database row is updated first, and the file is moved only when exactly
					// one row changed. A file whose ID matches no row is left where it is. If
					// File.Move throws after the update, the row gets its old folder back and the
					// error is passed on.
					if( db.ExecuteSql("UPDATE GetPhotos SET PhotoPath = '" +
						DBUtils.SecureSqlString(DestPath) + "' "+
						"WHERE (ID = " + PicFiles[i].id + ")") == 1)
					{
						try
						{
							File.Move(PicFiles[i].path, DestPath+"\\"+PicFiles[i].filename);
						}
						catch(Exception)
						{
							db.m_Cmd.Parameters.Clear();
							db.m_Cmd.Parameters.Add("@PhotoPath", OleDbType.VarWChar).Value = ti.Path;
							db.m_Cmd.Parameters.Add("@ID", OleDbType.Integer).Value = PicFiles[i].id;
							db.ExecuteSql("UPDATE GetPhotos SET PhotoPath = @PhotoPath WHERE (ID = @ID)");
							db.Close();
							throw;
						}
						progressBar1.Increment(1);
					}
				}
			}

			db.Close();
		}


		private void treeView1_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			Cursor.Current=Cursors.WaitCursor;

			// only for user checks and when recursive is set
			if((e.Action != TreeViewAction.Unknown) && checkBox_rekursiv.Checked)
			{
				Check(e.Node);
			}
			TotalSize=0;
			// calc size of selected files
			foreach(TreeNode tn in treeView1.Nodes)
				FindCheckedItems(tn);
			CalcSize();
			Cursor.Current=Cursors.Default;
		}

		// prints out total byte size of all currently selected files
		void CalcSize()
		{
			// Example: 1536 bytes fall in the second range and show as "1.5 KB"; a negative total
			// matches no range and leaves the label unchanged.
			if(0<=TotalSize && TotalSize<1024)
			{
				label_size.Text = "Size of selected files: " + TotalSize + " bytes";
			}
			if(1024<=TotalSize && TotalSize<1048576)
			{
				Double size = TotalSize/1024d;
				label_size.Text = "Size of selected files: " + Math.Round(size, 2) + " KB";
			}
			if(1048576<=TotalSize && TotalSize<1073741824)
			{
				Double size = TotalSize/1048576d;
				label_size.Text = "Size of selected files: " + Math.Round(size, 2) + " MB";
			}
			if(1073741824<=TotalSize)
			{
				Double size = TotalSize/1073741824d;
				label_size.Text = "Size of selected files: " + Math.Round(size, 2) + " GB";
			}
		}

		/// <summary>
		/// Copies the node's check state down to every descendant, depth first.
		/// </summary>
		void Check(TreeNode t)
		{
			foreach(TreeNode tn in t.Nodes)
			{
				tn.Checked = t.Checked;
				Check(tn);
			}
		}


	    private void button_browse_Click(object sender, System.EventArgs e)
		{
			// set current dir to last destination path
			if(Directory.Exists(textBox_destpath.Text))
				folderBrowserDialog1.SelectedPath = textBox_destpath.Text;
			if(folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
			{
				textBox_destpath.Text = folderBrowserDialog1.SelectedPath;
			}
		}


		/// <summary>
		/// Tree node tag: one folder, with the files found in it and their combined byte size.
		/// </summary>
		public class NodeInfo
		{
			/// <summary>
			/// Null for a root read from the database, equal to Path for a root made by BuildNode,
			/// otherwise the full parent folder.
			/// </summary>
			public string ParentDir;
			public string Path;
			public string DirName;
			public ArrayList FileList;
			public long Size;

			public NodeInfo()
			{
				FileList=new ArrayList();
			}

			// add file for movement
			public void AddFile(string path, int id)
			{
				// The file name is the text after the last backslash, e.g. "img01.jpg" from
				// "C:\Photos\img01.jpg".
				string[] parts = path.Split('\\');
				FileList.Add(new PicInfo(path, id, parts[parts.Length-1]));
			}

			// get array of PicInfo
			public PicInfo[] GetFiles()
			{
				PicInfo[] picInfo = new PicInfo[FileList.Count];
				for(int i=0; i<FileList.Count; i++)
				{
					picInfo[i] = (PicInfo)FileList[i];
				}
				return picInfo;
			}

			// returns number of files
			// similar to arraylist count
			public int FileCount
			{
				get
				{
					return FileList.Count;
				}
			}


			// returns contentsize in form of " (2.3 GB)", " (56 bytes)" or ""
			public string ContentSize()
			{
				// A Size of 0 returns "", so folders without existing files show only their name.
				// Example: 2,500,000 bytes divide by 1,048,576 to give 2.384, shown as " (2.38
				// MB)".
				if(0<Size && Size<1024)
				{
					return " (" + Size + " bytes)";
				}
				if(1024<=Size && Size<1048576)
				{
					Double size = Size/1024d;
					return " (" + Math.Round(size, 2) + " KB)";
				}
				if(1048576<=Size && Size<1073741824)
				{
					Double size = Size/1048576d;
					return " (" + Math.Round(size, 2) + " MB)";
				}
				if(1073741824<=Size)
				{
					Double size = Size/1073741824d;
					return " (" + Math.Round(size, 2) + " GB)";
				}
				return "";
			}
		}
		/// <summary>
		/// One movable photo: its full source path, its row ID in GetPhotos and its bare file name,
		/// which is joined to the destination folder.
		/// </summary>
		public struct PicInfo
		{
			public string path;
			public int id;
			public string filename;

			public PicInfo(string path, int id, string filename)
			{
				this.path = path;
				this.id = id;
				this.filename = filename;
			}
		}
	}
}
