/*
 * Command-line run of a product-property workflow on an IFC model. It opens the file with Xbim,
 * collects its products, wraps each one in a ProductEntity, filters them with a text query and
 * writes JSON and CSV copies. The order matters: FilterBy fills entities before the wrapping step,
 * and the found list is read only after Query returns a non-negative value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrateBex.NewPresentation;
using BrateBex.NewPresentation.Models;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Examples
{
    /// <summary>
    /// BrateBex's logic without its WPF view: reads an IFC file (a small sample when none is given),
    /// fills the property panel's entities, runs a filter query and exports JSON and CSV.
    /// Usage: BrateBex [model.ifc] [query]
    /// </summary>
    public static class BrateBexExample
    {
        /// <summary>
        /// Two walls, each with a Length quantity: 4.2 for Wall A and 1.5 for Wall B. The default
        /// query's threshold of 2 falls between them.
        /// </summary>
        const string Sample = "ISO-10303-21;\nHEADER;FILE_SCHEMA(('IFC4'));ENDSEC;\nDATA;\n" +
            "#1=IFCWALL('w1',$,'Wall A',$,$,$,$,$,$);\n#2=IFCWALL('w2',$,'Wall B',$,$,$,$,$,$);\n" +
            "#3=IFCQUANTITYLENGTH('Length',$,$,4.2,$);\n#4=IFCQUANTITYLENGTH('Length',$,$,1.5,$);\n" +
            "#5=IFCELEMENTQUANTITY('q1',$,'Qto',$,$,(#3));\n#6=IFCELEMENTQUANTITY('q2',$,'Qto',$,$,(#4));\n" +
            "#7=IFCRELDEFINESBYPROPERTIES('r1',$,$,$,(#1),#5);\n#8=IFCRELDEFINESBYPROPERTIES('r2',$,$,$,(#2),#6);\n" +
            "ENDSEC;\nEND-ISO-10303-21;\n";

        public static int Run(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "bratebex-sample.ifc");
            if (args.Length == 0) File.WriteAllText(file, Sample);
            string query = args.Length > 1 ? args[1] : "(CachedQueryList[ \"Length\" ].NumericValue > 2 && CachedQueryList[ \"Length\" ].Value != \"*\")";

            var store = IfcStore.Open(file);
            var entities = new List<IPersistEntity>();
            Console.WriteLine($"{file}: {store.Instances.Count()} instances, {store.FilterBy<IIfcProduct>(entities)} products");
            var products = entities.Select(e => new ProductEntity(e)).ToList();
            foreach (var p in products)
                Console.WriteLine($"  {p.ClassType} '{p.ObjectProperties["Name"].Value}': {p.ToString().Replace("\r\n", "; ")}");

            if (products.Query(query, out var found) < 0) return 1;
            Console.WriteLine($"query {query}: {string.Join(", ", found.Select(p => p.ObjectProperties["Name"].Value))}");

            // The outputs go to the temp folder under the input file's base name, e.g.
            // bratebex-sample.json and bratebex-sample.csv.
            var output = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(file));
            // && stops at a failed JSON export, so the CSV is not written in that case.
            bool ok = products.Serialize(output + ".json", ProductIOEngine.SerializationFormat.JSON)
                && products.Serialize(output + ".csv", ProductIOEngine.SerializationFormat.CSV);
            Console.WriteLine($"exported {output}.json and {output}.csv: {ok}");
            return ok ? 0 : 1;
        }
    }
}
