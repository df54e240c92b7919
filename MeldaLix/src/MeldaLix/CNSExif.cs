/*
 * Holds a native EXIF handle and releases it through the library on Close.
 */
namespace MeldaLix
{
    public unsafe class CNSExif
    {
        protected void*  m_Exif = null;

        public void Close()
        {
            if (m_Exif!=null)
                NativeMethods._IS3EXIFRelease(m_Exif);
        }
    }
}
