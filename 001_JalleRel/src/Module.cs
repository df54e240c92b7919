using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe class Module
{
	/// <summary>
	/// SuppressUnmanagedCodeSecurity skips the runtime's permission stack walk on every call.
	/// </summary>
	[DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity, PreserveSig]
	public static extern void GetSystemInfo(_SYSTEM_INFO* p0);
}
