// Stand-in for the Windows Mobile assemblies that the code names in `using` lines only
// (Microsoft.WindowsMobile.Status, Microsoft.WindowsCE.Forms): nothing from them is used.
namespace Microsoft.WindowsMobile.Status { }
namespace Microsoft.WindowsCE.Forms { }
