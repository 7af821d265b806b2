/*
 * Keeps one process-wide settings object, loaded from the "settings" file in isolated storage the
 * first time the class is used. If loading fails, built-in defaults take its place. CheckDefaults
 * then repairs the resolution, player names and group name, so at startup Current has at least
 * 400x600, four names and a non-empty group name. Save writes the XML back to the same file.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace BrariTro.Episode1.Configuration
{
    public class BrariTroSettings
    {
        private static BrariTroSettings current;

        public int PrefferedWidth { get; set; }
        public int PrefferedHeight { get; set; }
        public bool Multisampling { get; set; }
        public bool StartBackgroundMusic { get; set; }
        public bool Fullscreen { get; set; }
        public bool Vsync { get; set; }
        public bool ArrowController { get; set; }
        public bool DynamicCamera { get; set; }
        public bool PlaySoundEffects { get; set; }
        public string[] PlayerNames { get; set; }
        public string GroupName { get; set; }

        private void CheckDefaults()
        {
            // Heights under 400 become 480 and widths under 600 become 800; e.g. a stored 1024x300
            // becomes 1024x480.
            if (PrefferedHeight < 400) PrefferedHeight = 480;
            if (PrefferedWidth < 600) PrefferedWidth = 800;
            // Fewer than four names replaces the whole array, so any names that were set are
            // discarded.
            if (PlayerNames == null || PlayerNames.Length < 4)
                PlayerNames = new string[] { "Player 1", "Player 2", "Player 3", "Player 4" };

            // Runs after the names are fixed, so PlayerNames has at least one entry to fall back
            // on.
            if (GroupName == null || GroupName.Length == 0)
                GroupName = PlayerNames[0];
        }

        public BrariTroSettings()
        {
            // XmlSerializer creates instances through this constructor, so a file without
            // StartBackgroundMusic keeps it true.
            StartBackgroundMusic = true;
        }

        static BrariTroSettings()
        {
            //try to load settings.
            //if loadig was not success full replace current with default settings
            try
            {
                // A missing file, unreadable storage or bad XML all land in the catch below.
                current = Load();
            }
            catch (Exception)
            {
                current = new BrariTroSettings
                {
                    Fullscreen = true,
                    DynamicCamera = true,
                    PlaySoundEffects = true,
                    Vsync = true,
                    StartBackgroundMusic = true
                };
            }
            current.CheckDefaults();

        }


        public static BrariTroSettings Current
        {
            get { return current; }
        }

        public void Save()
        {
            try
            {
                // Save reports nothing on failure: any exception from storage or serialization is
                // caught and ignored.
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForDomain())
                {
                    using (IsolatedStorageFileStream stream = file.OpenFile("settings", FileMode.Create,
                    FileAccess.Write))
                    {
                        XmlSerializer xmlwrt = new XmlSerializer(this.GetType());
                        xmlwrt.Serialize(stream, this);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Throws when the file is missing or invalid; the static constructor relies on this to
        /// fall back to defaults.
        /// </summary>
        public static BrariTroSettings Load()
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForDomain())
            {
                using (IsolatedStorageFileStream stream = file.OpenFile("settings", FileMode.Open,
                FileAccess.Read))
                {
                    XmlSerializer xra = new XmlSerializer(typeof(BrariTroSettings));
                    return (BrariTroSettings)xra.Deserialize(stream);
                }
            }
        }

    }
}
