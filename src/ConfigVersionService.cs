/*
 * Holds the parsed list of published config versions as a process-wide singleton. It answers
 * whether a config, identified by ID and version, has a newer entry that supports a given app
 * version. ResolveConfigVersion must run first; until then every check reports no update.
 */
using MovieMaker.Common.Base;
using MovieMaker.ElementsManager.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MovieMaker.ElementsManager
{
    public class ConfigVersionService : SingletonBase<ConfigVersionService>
    {
        public List<ConfigVersionEntity> ConfigVersions { get; private set; }

        private ConfigVersionService() { }

        public void ResolveConfigVersion(string jsonContent)
        {
            if (string.IsNullOrWhiteSpace(jsonContent))
            {
                throw new ArgumentNullException(nameof(jsonContent));
            }
            ConfigVersions = JsonConvert.DeserializeObject<List<ConfigVersionEntity>>(jsonContent);
        }

        public bool CheckNewVersion(Guid id, string version, string app_version)
        {
            if (ConfigVersions == null || ConfigVersions.Count == 0)
            {
                return false;
            }
            // An entry matches only if its ID equals id, its version is strictly higher, and its
            // supported apps include app_version.
            return ConfigVersions.Any(t => (t.ID == id) && NeedUpdate(t, id, version) && (t.Suport_Apps != null) && (t.Suport_Apps.Contains(app_version)));
        }

        public ConfigVersionEntity CheckUpdateEntity(Guid id, string version, string app_version, string configType)
        {
            if (ConfigVersions == null || ConfigVersions.Count == 0)
            {
                return null;
            }

            // With an empty ID and an empty version there is nothing to compare. The first entry
            // of the requested type, ignoring case, that supports app_version is returned instead.
            if (Guid.Empty.Equals(id) && string.IsNullOrEmpty(version))
            {
                if (string.IsNullOrEmpty(configType))
                {
                    throw new ArgumentNullException(nameof(configType));
                }
                return ConfigVersions.FirstOrDefault(t => (configType.Equals(t.Type, StringComparison.OrdinalIgnoreCase)) && (t.Suport_Apps != null) && (t.Suport_Apps.Contains(app_version)));
            }

            return ConfigVersions.FirstOrDefault(t => (t.ID == id) && NeedUpdate(t, id, version) && (t.Suport_Apps != null) && (t.Suport_Apps.Contains(app_version)));
        }

        private bool NeedUpdate(ConfigVersionEntity versionEntity, Guid id, string version)
        {
            if (versionEntity != null)
            {
                // System.Version compares numerically by component, so "1.10" is newer than "1.9";
                // a null or malformed string throws here.
                var ver1 = new System.Version(versionEntity.Version);
                var ver2 = new System.Version(version);
                return ver1 > ver2;
            }
            return false;
        }
    }
}
