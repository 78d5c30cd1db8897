/*
 * Writes product data to disk in one of three forms: indented JSON, one CSV file, or five CSV
 * files split by property group. Either input is accepted: a list of ProductEntity, or
 * IPersistEntity items that are first converted into ProductEntity. Both public Serialize
 * overloads pass their arguments to Valid.Validate and ErrorMngr.Check, and they return false if
 * that check returns true. Every writer catches its own exceptions, hands them to
 * ErrorMngr.RaiseEx and returns false instead of throwing.
 */
using BrateBex.NewPresentation.Models;
using CsvHelper;
using CsvHelper.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Common;

namespace BrateBex.NewPresentation
{

    public static class ProductIOEngine
    {
        public enum SerializationFormat
        {
            JSON,
            CSV,
            CSV_MULTI
        }
        #region Public APIs
        public static bool Serialize(this List<ProductEntity> products, string filename, SerializationFormat format)
        {
            // idx is filled by Validate through ref and then passed to Check together with the
            // validation result.
            int idx = 0;
            if (ErrorMngr.Check(Valid.Validate(ref idx, new object[] { products, filename }), idx, "", false)) return false;

            switch (format)
            {
                case SerializationFormat.CSV:
                    return _serializeCSV(filename, products);
                case SerializationFormat.CSV_MULTI:
                    return _serializeCSV(filename, products, true);
                case SerializationFormat.JSON:
                    return _serializeJSON(filename, products);
                default:
                    // Reached only when a value outside the three enum members is cast to
                    // SerializationFormat.
                    return false;
            }

        }
        public static bool Serialize(this List<IPersistEntity> entities, string filename, SerializationFormat format)
        {
            int idx = 0;
            if (ErrorMngr.Check(Valid.Validate(ref idx, new object[] { entities, filename }), idx, "", false)) return false;

            List<ProductEntity> products = new List<ProductEntity>();
            try
            {
                // All conversion happens before any file is opened, so if the constructor throws
                // for one entity the whole call fails and nothing is written.
                entities.ForEach(entity => products.Add(new ProductEntity(entity)));
            }
            catch (Exception e)
            {
                ErrorMngr.RaiseEx(e, false);
                return false;
            }
            // The ProductEntity overload repeats the validation before choosing a writer by
            // format.
            return Serialize(products, filename, format);
        }

        #endregion

        #region Privates

        #region Serialization

        #region Multi-file CSV

        private static bool _serializeCSV(string filename, List<ProductEntity> products, bool multiFile = false)
        {
            // The multi-file layout is written here; a plain CSV request writes one file below.
            if (multiFile)
            {
                var dirName = Path.GetDirectoryName(filename);
                var name = Path.GetFileNameWithoutExtension(filename);
                // For "C:\data\model.csv" baseName is "C:\data\model", so the first file is
                // "C:\data\model.types.csv"; a bare "model.csv" has an empty directory, so the
                // files are named relative to the working folder.
                var baseName = Path.Combine(dirName, name);

                var typesFileName = baseName + ".types.csv";
                var objectsFileName = baseName + ".objs.csv";
                var propsFileName = baseName + ".properties.csv";
                var qtyFileName = baseName + ".quantities.csv";
                var matFileName = baseName + ".materials.csv";

                // All five writes run even if an earlier one fails, because the results are
                // combined only at the end; one failed file leaves the others written while the
                // call returns false.
                var typesResult = _writeFileCSV(typesFileName, csv =>
                { //write single file
                    // SelectMany flattens this group from every product into a single list of
                    // records for the file.
                    var data = products.SelectMany(p => p.TypeProperties).ToList();
                    csv.WriteRecords(data);
                });

                var objectsResult = _writeFileCSV(objectsFileName, csv =>
                { //write single file
                    var data = products.SelectMany(p => p.ObjectProperties).ToList();
                    csv.WriteRecords(data);
                });

                var propsResult = _writeFileCSV(propsFileName, csv =>
                { //write single file
                    var data = products.SelectMany(p => p.Properties).ToList();
                    csv.WriteRecords(data);
                });

                var qtyResult = _writeFileCSV(qtyFileName, csv =>
                { //write single file
                    var data = products.SelectMany(p => p.Quantities).ToList();
                    csv.WriteRecords(data);
                });

                var matResult = _writeFileCSV(matFileName, csv =>
                { //write single file
                    var data = products.SelectMany(p => p.Materials).ToList();
                    csv.WriteRecords(data);
                });
                GC.Collect();
                return matResult && qtyResult && propsResult && typesResult && objectsResult;
            }
            // One file: the five groups of every product, in the multi-file layout's columns.
            return _writeFileCSV(filename, csv => csv.WriteRecords(products.SelectMany(p => p.TypeProperties.Concat(p.ObjectProperties).Concat(p.Properties).Concat(p.Quantities).Concat(p.Materials))));
        }

        /// <summary>
        /// Shared by both CSV paths, so every CSV file gets the same trimming and class maps and
        /// the same error handling.
        /// </summary>
        private static bool _writeFileCSV(string filename, Action<CsvWriter> callback)
        {
            try
            {
                // StreamWriter overwrites an existing file, and a file that is partly written when
                // the callback throws stays on disk.
                using (var writer = new StreamWriter(filename))
                {
                    using (var csv = new CsvWriter(writer))
                    {
                        // The configuration is set before the callback runs, so every record it
                        // writes uses this trimming and these registered maps.
                        csv.Configuration.TrimOptions = TrimOptions.Trim;
                        csv.Configuration.RegisterClassMap<AtomicProductPropertyMapper>();
                        csv.Configuration.RegisterClassMap<ProductEntityMapper>();
                        // Exceptions thrown inside the callback land in the catch below, the same
                        // as a failure to open the file.
                        callback?.Invoke(csv);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                ErrorMngr.RaiseEx(e, false);
                return false;
            }
        }
        #endregion

        #region JSON
        private static bool _serializeJSON(string filename, List<ProductEntity> products)
        {
            try
            {
                // File.CreateText replaces any existing file with the same name.
                using (var file = File.CreateText(filename))
                {
                    JsonSerializer serializer = new JsonSerializer()
                    {
                        Formatting = Newtonsoft.Json.Formatting.Indented
                    };
                    // The whole list is written as one indented JSON array.
                    serializer.Serialize(file, products);
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorMngr.RaiseEx(e, false);
                return false;
            }

        }
        #endregion
        #endregion

        #endregion
    }
}
