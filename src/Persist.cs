/*
 * Batches writes of the plug-in's config file. init turns off BepInEx's save on every set, so
 * binding and each slider step only store values; setters mark dirty instead. tick writes once
 * dirty and no drag is held, write and flush write at once on closing the panel and on quit, and
 * saveConfig writes at once for PlayerMemory.
 */
using BepInEx.Configuration;

namespace SuperBoplBattle
{
    public static class Persist
    {
        static ConfigFile config;
        /// <summary>
        /// Set after storing a value; cleared by the next write.
        /// </summary>
        public static bool dirty;

        public static void init(ConfigFile file)
        {
            config = file;
            config.SaveOnConfigSet = false;
            // The binds that follow are written together by the first tick.
            dirty = true;
        }

        /// <summary>
        /// Called every frame with whether the left button is down while the panel is open, so a
        /// drag writes once it ends rather than on every step.
        /// </summary>
        public static void tick(bool held)
        {
            if (dirty && !held) { write(); }
        }

        public static void write()
        {
            if (config == null) { return; }
            config.Save();
            dirty = false;
        }

        public static void flush()
        {
            write();
        }

        public static void saveConfig()
        {
            write();
        }
    }
}
