/*
 * Builds the elements service over the per-user and bundled catalogue folders, fetches the online
 * version list, then walks every ResourceTypes value. For each type it prints the category tree
 * and each material, and remembers the first material not yet downloaded across all types.
 * InitiateOnlineVersion is finished before any LoadMaterials call. Only that one remembered
 * material, if there is one, is downloaded, with a line printed for each progress report.
 */
using MovieMaker.Common.Utls;
using MovieMaker.Common.WebService;
using MovieMaker.ElementsManager.Impl;
using MovieMaker.LogFactory.Factory;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.ResourceUpdateModels;
using System;
using System.Collections.Generic;

/// <summary>
/// Does the host's part: prints every catalogue, then downloads the first material that is not
/// downloaded yet. Arguments: the version list's url and the app version.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        var logger = new ConsoleLog();
        var service = new ElementsServiceImpl(PathUtils.LocalConfigsPath, PathUtils.ConfigAppPath, logger, null);
        // Wait blocks Main until the version list is handled. args[0] is the list's url and
        // args[1] the app version; fewer than two arguments throws IndexOutOfRangeException here.
        service.InitiateOnlineVersion(args[0], args[1]).Wait();

        MaterialModel pending = null;
        foreach (ResourceTypes type in Enum.GetValues(typeof(ResourceTypes)))
        {
            var result = service.LoadMaterials(type);
            Console.WriteLine(type);
            PrintCategories(result.Item1, "  ");
            foreach (var material in result.Item2)
            {
                Console.WriteLine("  - " + material.DisplayName + " [" + material.CategoryPathName + "] " + (material.IsDownload ? "downloaded" : "not downloaded"));
                // Later undownloaded materials are still printed, but only the first one found is
                // kept for download.
                if (pending == null && !material.IsDownload)
                    pending = material;
            }
        }

        if (pending == null)
            return;
        Console.WriteLine("Downloading " + pending.DisplayName);
        // Result blocks until the download ends; the lambda prints the received and total byte
        // counts it is handed.
        var done = service.DownLoadAsync(new HttpWebService(logger), pending,
            (received, total) => Console.WriteLine("  " + received + " of " + total + " bytes")).Result;
        Console.WriteLine(done ? "Downloaded " + pending.DisplayName : "Download failed");
    }

    /// <summary>
    /// Recurses depth first, adding two spaces per level, so each child prints directly under its
    /// parent.
    /// </summary>
    static void PrintCategories(List<ICategory> categories, string indent)
    {
        foreach (var category in categories)
        {
            Console.WriteLine(indent + category.CategoryName + " (" + category.Count + ")");
            PrintCategories(category.Children, indent + "  ");
        }
    }
}
