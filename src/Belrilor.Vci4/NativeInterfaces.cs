using System.Runtime.InteropServices;

// opaque native driver instance object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IVciDriver
{
	private long reserved;
}

// opaque native driver manager object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IVciDriverManager
{
	private long reserved;
}

// opaque native driver enumerator object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IVciEnumDriver
{
	private long reserved;
}
