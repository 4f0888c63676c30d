/*
 * Holds one setting's help text, optional picture name and popup width.
 */
namespace SuperBoplBattle;

public class HelpEntry {
    public string text;
    // Relative to help/ in the manifest resources, null for none.
    public string image;
    public float width;
}
