using MovieMaker.Models.Model;
using System.Collections.Generic;

namespace MovieMaker.Infrastructure.Interfaces
{
    /// <summary>
    /// File and font probing that the host program implements and hands in.
    /// </summary>
    public interface IFileOpration
    {
        PropertiesInfo GetProperties(string file, string option);

        /// <summary>
        /// The installed font files of a family; empty when none is installed.
        /// </summary>
        string[] InFonts(string family);

        IEnumerable<string> GetFontFamiles(string fontFile);
    }
}
