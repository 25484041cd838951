// Stand-in for the phone's Microsoft.WindowsMobile.Status and Microsoft.WindowsCE.Forms
// assemblies. The code names these namespaces only in `using` lines and uses nothing from them;
// a program compiles this file as linked source, since an assembly cannot carry an empty namespace.
namespace Microsoft.WindowsMobile.Status
{
}

namespace Microsoft.WindowsCE.Forms
{
}
