/*
 * Describes one entry of the online version manifest: a config type with its version and download
 * URL, plus the app versions it supports. Newtonsoft uses the public constructor, which does not
 * chain to the private one, so Suport_Apps stays null when the JSON omits it.
 */
using MovieMaker.Models.Model.EnumType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MovieMaker.ElementsManager.Entities
{
    public class ConfigVersionEntity
    {
        public Guid ID { get; private set; }
        public string Version { get; private set; }
        public string Url { get; private set; }
        public string Type { get; private set; }
        public List<string> Suport_Apps { get; set; }


        private ConfigVersionEntity()
        {
            this.Suport_Apps = new List<string>();
        }
        [JsonConstructorAttribute]
        public ConfigVersionEntity(Guid id, string version, string url, string type)
        {
            this.ID = id;
            this.Version = version;
            this.Url = url;
            this.Type = type;
        }
    }
}
