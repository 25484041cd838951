// Stand-in for the Gentle.POCKETPLUG library that MellaFen's ANumeric, ATxtBox, ACmbBox and AUpDown
// name in `using` lines; they use nothing from it, so the namespace is all there is.
namespace Gentle.POCKETPLUG
{
}
