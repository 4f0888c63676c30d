/*
 * Keeps the namespace Landfall.Network in existence: the plug-in has "using Landfall.Network;"
 * (Controls.cs, Controls.2.cs) but uses no type from it, and a namespace exists only while it holds
 * a type.
 */
namespace Landfall.Network
{
    internal static class NamespaceMarker
    {
    }
}
