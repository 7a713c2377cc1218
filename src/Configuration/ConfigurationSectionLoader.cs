/*
 * Loads a configuration section of type T from the executable's configuration for a chosen user
 * level, creates it and any missing section groups when it is absent, and writes changes back on
 * Save. The opened Configuration object, the section name and the loaded section sit in static
 * fields, so every loader of the same T shares them. GetSection, Save and Refresh all act on that
 * one cached state.
 */
using System.Configuration;
using Midaro.ServiceConnector.Diagnostics;

namespace Midaro.ServiceConnector.Configuration
{
    public class ConfigurationSectionLoader<T> where T : ConfigurationSection, new()
    {
        /// <summary>
        /// Static, like the fields below, so one value is shared by every instance of the same
        /// closed type and the latest constructor call sets it.
        /// </summary>
        private static ConfigurationUserLevel _userLevel = ConfigurationUserLevel.PerUserRoamingAndLocal;
        /// <summary>
        /// Opened lazily by the Configuration property; Save writes through this same object.
        /// </summary>
        private static System.Configuration.Configuration _configuration = null;
        private static string SectionName;
        /// <summary>
        /// Null until the first GetSection, and null again after Refresh.
        /// </summary>
        private static T Section = default(T);

        public ConfigurationSectionLoader(string sectionName)
            : this(sectionName, ConfigurationUserLevel.PerUserRoamingAndLocal)
        {
        }

        public ConfigurationSectionLoader(string sectionName, ConfigurationUserLevel userLevel)
        {
            // A null or empty name throws ArgumentException carrying the argument name.
            Guard.NotEmpty(sectionName, "sectionName");

            ConfigurationSectionLoader<T>.SectionName = sectionName;
            _userLevel = userLevel;
        }

        /// <summary>
        /// Opens the file on first use and reuses it until Refresh clears it, so a section changed
        /// through GetSection is the one Save writes.
        /// </summary>
        private System.Configuration.Configuration Configuration
        {
            get
            {
                if (null == _configuration)
                    _configuration = ConfigurationManager.OpenExeConfiguration(_userLevel);
                return _configuration;
            }
        }

        public T GetSection()
        {
            T section = Section;
            if (null == section)
            {
                // A name with slashes, such as "a/b/c", is looked up through its section groups as
                // a path.
                section = (T)this.Configuration.GetSection(SectionName);
                // When no section exists, a new default T is created and registered, so a later
                // Save writes it out.
                if (null == section)
                    AddSection(section = new T());
                // Cached, so later calls return this same object and its edits are kept until
                // Refresh.
                Section = section;
            }
            return section;
        }

        /// <summary>
        /// Adds the section, and the groups of its path that are missing, to the configuration,
        /// so that Save writes it.
        /// </summary>
        private void AddSection(T section)
        {
            // For "a/b/c" the loop walks "a" and then "b" as groups, adding any that are missing,
            // and "c" becomes the section; a name without slashes goes straight into the root
            // group.
            string[] names = SectionName.Split('/');
            ConfigurationSectionGroup group = this.Configuration.RootSectionGroup;
            for (int i = 0; i < names.Length - 1; i++)
            {
                if (null == group.SectionGroups[names[i]])
                    group.SectionGroups.Add(names[i], new ConfigurationSectionGroup());
                group = group.SectionGroups[names[i]];
            }
            // Lets the section be defined at the per-user levels as well, which the user-level
            // files opened above need.
            section.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
            group.Sections.Add(names[names.Length - 1], section);
        }

        /// <summary>
        /// Clears the cache and closes the open Configuration object, so the next GetSection reads
        /// the files again.
        /// </summary>
        public void Refresh()
        {
            // Makes ConfigurationManager read the section from disk again; the cleared fields
            // force the file to be reopened.
            ConfigurationManager.RefreshSection(SectionName);
            _configuration = null;
            Section = default(T);
        }

        public void Save()
        {
            // Modified mode writes only properties that were changed.
            this.Configuration.Save(ConfigurationSaveMode.Modified);
        }
    }
}
