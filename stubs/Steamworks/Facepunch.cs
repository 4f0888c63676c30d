/*
 * Keeps the namespace Facepunch.Steamworks in existence: the plug-in has "using Facepunch.Steamworks;"
 * (Controls.cs, Controls.2.cs) but uses no type from it, and a namespace exists only while it holds
 * a type.
 */
namespace Facepunch.Steamworks
{
    internal static class NamespaceMarker
    {
    }
}
