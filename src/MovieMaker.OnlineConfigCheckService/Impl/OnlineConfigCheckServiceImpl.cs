/*
 * Validates two kinds of content from the catalogue server: the version list and one catalogue.
 * Each check parses the JSON and returns a failed CheckResult with a reason instead of throwing,
 * leaving it to the caller to keep or drop the content.
 */
using MovieMaker.ElementsManager.Entities;
using MovieMaker.OnlineConfigCheckService.DTO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MovieMaker.OnlineConfigCheckService.Impl
{
    /// <summary>
    /// Checks what the catalogue server sent before it is saved or used.
    /// </summary>
    public class OnlineConfigCheckServiceImpl
    {
        public CheckResult CheckConfigVersion(string content, string appVersion)
        {
            List<ConfigVersionEntity> versions;
            try
            {
                versions = JsonConvert.DeserializeObject<List<ConfigVersionEntity>>(content);
            }
            catch (Exception ex)
            {
                return Fail("config version is not a version list: " + ex.Message);
            }
            // Content of "null" or an empty string deserializes to null, and it fails here instead
            // of passing as an empty list.
            if (versions == null)
                return Fail("config version is empty");
            // Every entry must parse as System.Version, such as "1.0" or "2.3.1". A bare "1" or
            // "v1.0" fails the whole list.
            if (versions.Any(t => t == null || !Version.TryParse(t.Version, out _)))
                return Fail("config version has an entry without a valid Version");
            // An empty list [] passes the checks above but fails here, since no entry lists
            // appVersion.
            if (!versions.Any(t => t.Suport_Apps != null && t.Suport_Apps.Contains(appVersion)))
                return Fail("config version lists no entry for app version " + appVersion);

            return new CheckResult { IsSuccess = true };
        }

        public CheckResult CheckConfigContent(string url, string content, string version)
        {
            // Whitespace-only content fails before any parsing.
            if (string.IsNullOrWhiteSpace(content))
                return Fail("config [" + url + "] is empty");

            ConfigContentEntity config;
            try
            {
                config = JsonConvert.DeserializeObject<ConfigContentEntity>(content);
            }
            catch (Exception ex)
            {
                return Fail("config [" + url + "] is not a catalogue: " + ex.Message);
            }
            // A null catalogue also fails this check, and its message then shows an empty version.
            if (config == null || config.Version != version)
                return Fail("config [" + url + "] version " + config?.Version + " is not " + version);

            return new CheckResult { IsSuccess = true };
        }

        private static CheckResult Fail(string message)
        {
            return new CheckResult { IsSuccess = false, Message = message };
        }
    }
}
