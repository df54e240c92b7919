/*
 * Declares the kernel32 GetSystemInfo import and the sequential struct it writes into, so callers
 * can pass a stack struct's address.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe class NativeMethods
{
	/// <summary>
	/// SuppressUnmanagedCodeSecurity skips the per-call security stack walk.
	/// </summary>
	[DllImport("kernel32.dll"), SuppressUnmanagedCodeSecurity, PreserveSig]
	public static extern void GetSystemInfo(_SYSTEM_INFO* SystemInfo);
}

/// <summary>
/// The Win32 SYSTEM_INFO layout that GetSystemInfo fills.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct _SYSTEM_INFO
{
	public ushort wProcessorArchitecture;
	public ushort wReserved;
	public uint dwPageSize;
	/// <summary>
	/// Pointer-sized fields keep later offsets correct in both 32- and 64-bit processes.
	/// </summary>
	public System.IntPtr lpMinimumApplicationAddress;
	public System.IntPtr lpMaximumApplicationAddress;
	public System.UIntPtr dwActiveProcessorMask;
	public uint dwNumberOfProcessors;
	public uint dwProcessorType;
	public uint dwAllocationGranularity;
	public ushort wProcessorLevel;
	public ushort wProcessorRevision;
}
