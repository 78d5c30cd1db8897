/*
 * Wraps GDAL, OGR and the native AnGdal.dll for raster and vector jobs: reprojecting a GeoTIFF and
 * writing its world file, copying .tfw sidecars, reading a projection parameter, exporting
 * shapefile geometries as GML, transforming points between EPSG systems, sharpening a folder of
 * images and unpacking zip archives. Init extracts GDAL's support files next to the assembly when
 * they are missing, and SetVariables points GDAL's data and plugin paths at that folder. Most
 * methods return a Status and put a message in the static LastError instead of throwing. The point
 * transform is one static field that a create method must fill before ApplyTrasform is used.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using AnGdalNet.Properties;
using OSGeo.GDAL;
using OSGeo.OGR;
using OSGeo.OSR;
using AnGdalNet.Support;
using ImageUnsharpMask;
using ICSharpCode.SharpZipLib.Zip;

namespace AnGdalNet
{
    public class AnGdalNet
    {
        /// <summary>
        /// The native entry points use cdecl with ANSI strings, and Update is marshalled as a
        /// function pointer. The caller must keep that delegate referenced for as long as the
        /// native code may call it.
        /// </summary>
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 Wrap([MarshalAs(UnmanagedType.LPStr)] String pszSrcFilename, [MarshalAs(UnmanagedType.LPStr)] String pszDstFilename, Int32 nPixels, Int32 nLines, Int32 nInit, Delegate Update);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 ContourCreate([MarshalAs(UnmanagedType.LPStr)] String pszSrcFilename, [MarshalAs(UnmanagedType.LPStr)] String pszDstFilename, [MarshalAs(UnmanagedType.LPStr)] String pszFormat, Double dfInterval, Double dfOffset, Int32 nInit, Delegate Update);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 SplitTiff([MarshalAs(UnmanagedType.LPStr)] String pszFile, Int32 cols, Int32 rows, Int32 nInit, Delegate Update);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 CreateNdvi(string[] pszImgList, int nCountImg, [MarshalAs(UnmanagedType.LPStr)] String pszOutNDVIFile, [MarshalAs(UnmanagedType.LPStr)] String pszFormula, Int32 nInit, Delegate Update);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 CreateNdviRGB([MarshalAs(UnmanagedType.LPStr)] String pszNdviFilename, [MarshalAs(UnmanagedType.LPStr)] String pszOutNdviRGBFilename, Int32 nStep, Int32 nInit, Delegate Update);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 ConvertGrbToRGB([MarshalAs(UnmanagedType.LPStr)] String pszGrbFilename, [MarshalAs(UnmanagedType.LPStr)] String pszOutRGBFilename, Int32 nInit, Delegate Update);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 GetBandCount([MarshalAs(UnmanagedType.LPStr)] String pszSourceFilename, Int32 nInit);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 CreateImgBand([MarshalAs(UnmanagedType.LPStr)] String pszImg, [MarshalAs(UnmanagedType.LPStr)] String pszImgSaveTo, int nBand, Int32 nInit);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 CreateCopy([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, [MarshalAs(UnmanagedType.LPStr)] String pszDestFile, Int32 nInit, Delegate Update);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Status TiffHistogram([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, GBand nBand, IntPtr nCount, Int32 nSize);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern double DataSetGetMin([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, GBand nBand);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern double DataSetGetMax([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, GBand nBand);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Status TiffColorConverter([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, [MarshalAs(UnmanagedType.LPStr)] String pszDestFile, [MarshalAs(UnmanagedType.LPStr)] String pszColorFile);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Status TiffFloat32To8BitConverter([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, [MarshalAs(UnmanagedType.LPStr)] String pszDestFile);
        /// <summary>
        /// Binds the native export GeoTiff2Twf under the managed name GeoTiff2Twf2, kept apart from
        /// the managed GeoTiff2Twf further down, which takes a UTM zone instead.
        /// </summary>
        [DllImport("AnGdal.dll", EntryPoint = "GeoTiff2Twf", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Status GeoTiff2Twf2([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, [MarshalAs(UnmanagedType.LPStr)] String pszDestFile);
        /// <summary>
        /// DataSetClose, DataSetGetValue and the size getters take no file argument, so the dataset
        /// they act on is state kept inside AnGdal.dll between calls.
        /// </summary>
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Status DataSetClose();
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern float DataSetGetValue(int nX, int nY);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Status DataSetOpen([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, GBand nBand);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int DataSetGetXSize(GBand nBand);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int DataSetGetYSize(GBand nBand);
        [DllImport("AnGdal.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Status TiffFloat32ToDemConverter([MarshalAs(UnmanagedType.LPStr)] String pszSrcFile, [MarshalAs(UnmanagedType.LPStr)] String pszDestFile);

        /// <summary>
        /// Shared by every method here and set only on failure paths. Nothing clears it on success,
        /// so it holds the message of the most recent failure.
        /// </summary>
        public static String LastError
        {
            get;
            set;
        }

        /// <summary>
        /// Copies the world file beside the input image to the matching name beside the output
        /// image. For example, C:\a\img.tif and C:\b\new.tif copy C:\a\img.tfw to C:\b\new.tfw.
        /// Only the paths are used, so neither image has to exist.
        /// </summary>
        public static Status CloneTfw(string csImageInPath, string csImageOutPath)
        {
            Status retVal = Status.SUCCESS;

            if (String.IsNullOrEmpty(csImageInPath) ||
                String.IsNullOrEmpty(csImageOutPath))
                return Status.BAD_PARAM;

            try
            {
                // get the file name
                string csTiffDir = Path.GetDirectoryName(csImageInPath);
                string csFileName = Path.GetFileNameWithoutExtension(csImageInPath);
                csTiffDir = csTiffDir + @"\" + csFileName + ".tfw";

                // A missing source .tfw is reported as FAIL with the path in LastError, not as
                // BAD_PARAM.
                if (System.IO.File.Exists(csTiffDir) == false)
                {
                    LastError = csTiffDir + " not exist";
                    return Status.FAIL;
                }

                string csTiffDirOut = Path.GetDirectoryName(csImageOutPath);
                string csFileNameOut = Path.GetFileNameWithoutExtension(csImageOutPath);
                csTiffDirOut = csTiffDirOut + @"\" + csFileNameOut + ".tfw";
                // File.Copy without overwrite throws when the destination .tfw already exists. The
                // catch below turns that into FAIL and keeps the exception message.
                System.IO.File.Copy(csTiffDir, csTiffDirOut);

            }
            catch (System.Exception x)
            {
                LastError = x.Message;
                retVal = Status.FAIL;
            }     
                                    

            return retVal;
        }

        /// <summary>
        /// Looks next to the executing assembly for gdal-data\geoccs.csv as a marker that the
        /// support files are deployed. Only when the marker is absent does it unpack deploygdal.zip
        /// from the same folder. Exceptions from DecompressEx, such as a missing zip, are not
        /// caught here.
        /// </summary>
        public static void Init()
        {
            string csPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            csPath = Path.GetDirectoryName(csPath);

            if (System.IO.File.Exists(csPath + @"\" + @"gdal-data\geoccs.csv") == false)
            {
                DecompressEx(csPath + @"\" + @"deploygdal.zip", csPath);
            }
        }

        public static Status GNTiffColorConverter(String pszSrcFile, String pszDestFile, String pszColorFile)
        {
            if ( String.IsNullOrEmpty(pszSrcFile) || 
                 String.IsNullOrEmpty(pszDestFile) || 
                 String.IsNullOrEmpty(pszColorFile))
            {
                LastError = "Invalid input parameter";
                return Status.BAD_PARAM;
            }

            try
            {

                Gdal.AllRegister();

                Dataset cDataSetSrc = Gdal.Open(pszSrcFile, Access.GA_ReadOnly);

                if (cDataSetSrc == null)
                {
                    LastError = "Invalid input dataset";
                    return Status.BAD_PARAM;
                }
            }
            catch (System.Exception x)
            {
                LastError = "Error: " + x.Message;
                return Status.FAIL;
            }

            return Status.SUCCESS;
        }

        /// <summary>
        /// Registers all GDAL drivers, then sets GDAL_DATA and GEOTIFF_CSV to csPath\gdal-data and
        /// GDAL_DRIVER_PATH to csPath\gdalplugins. The options are process-wide, so call this
        /// before opening datasets that need projection tables.
        /// </summary>
        public static Status SetVariables(string csPath)
        {
            if (String.IsNullOrEmpty(csPath))
                return Status.BAD_PARAM;

            try
            {
                Gdal.AllRegister();
                Gdal.SetConfigOption("GDAL_DATA", Path.Combine(csPath, "gdal-data"));
                Gdal.SetConfigOption("GEOTIFF_CSV", Path.Combine(csPath, "gdal-data"));
                Gdal.SetConfigOption("GDAL_DRIVER_PATH", Path.Combine(csPath, "gdalplugins"));
                // Also adds gdal-data to the locations GDAL searches when it looks up a support
                // file by name.
                Gdal.PushFinderLocation(Path.Combine(csPath, "gdal-data"));
            }
            catch (System.Exception x)
            {
                LastError = x.Message;
                return Status.FAIL;
            }

            return Status.SUCCESS;

        }

        /// <summary>
        /// Replaces the shared transform with one from EPSG:4326 (WGS 84 geographic) to EPSG:32633
        /// (WGS 84 / UTM zone 33N).
        /// </summary>
        public static void OgrCreateTrasform()
        {
            SpatialReference cWgs84SpatialReference = new SpatialReference("");
            SpatialReference cUtm33SpatialReference = new SpatialReference("");
            cWgs84SpatialReference.ImportFromEPSG(4326);
            cUtm33SpatialReference.ImportFromEPSG(32633);
            m_cTrasform = new CoordinateTransformation(cWgs84SpatialReference, cUtm33SpatialReference);
        }

        /// <summary>
        /// Replaces the shared transform with one between any two EPSG codes. An unknown code makes
        /// ImportFromEPSG fail before the field is changed.
        /// </summary>
        public static void OgrCreateTrasformEx(int nEPSGIn, int nEPSGOut)
        {
            SpatialReference cSrcSpatialReference = new SpatialReference("");
            SpatialReference cDstSpatialReference = new SpatialReference("");
            cSrcSpatialReference.ImportFromEPSG(nEPSGIn);
            cDstSpatialReference.ImportFromEPSG(nEPSGOut);
            m_cTrasform = new CoordinateTransformation(cSrcSpatialReference, cDstSpatialReference);
        }

        /// <summary>
        /// Reads every feature of every layer in the file and returns each geometry as a GML
        /// string, in layer order and then feature order. The out list is created before the
        /// argument check, so callers always receive a list, empty on BAD_PARAM.
        /// </summary>
        public static Status OgrLoadShp(string csFileNameIn, out List<string> csGMLFileOut)
        {            
            csGMLFileOut = new List<string>();
            if (String.IsNullOrEmpty(csFileNameIn))
                return Status.BAD_PARAM;

            try
            {
                // Points GDAL at the support folder beside the assembly, so a failure of that
                // setup is returned as it is before any file is opened.
                Status stRetVal = SetVariables(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                if (stRetVal != Status.SUCCESS)
                    return stRetVal;

                Ogr.RegisterAll();
                // The second argument 0 opens the source read-only.
                DataSource cOgrDatasource = Ogr.Open(csFileNameIn, 0);

                int nLayerCount = cOgrDatasource.GetLayerCount();
                for (int i = 0; i < nLayerCount; i++)
                {
                    Layer cLayer = cOgrDatasource.GetLayerByIndex(i);
                    string csName = cLayer.GetName();
                    cLayer.ResetReading();

                    Feature cFeature;
                    while ((cFeature = cLayer.GetNextFeature()) != null)
                    {
                        Geometry geometry = cFeature.GetGeometryRef();
                        int geomCount = geometry.GetGeometryCount();
                        wkbGeometryType type = geometry.GetGeometryType();
                        // Adds one GML string per feature, in the order GetNextFeature returns
                        // them after ResetReading.
                        csGMLFileOut.Add(geometry.ExportToGML());
                        geometry.Dispose();
                    }
                    cLayer.Dispose();
                }
                cOgrDatasource.Dispose();
            }
            catch (System.Exception x)
            {
                LastError = "Error on read shp file: " + x.Message;
                return Status.FAIL;
            }

            return Status.SUCCESS;
        }

        /// <summary>
        /// Builds the tile name from the full file name including its extension, so "d\x.tif" with
        /// col 2 and row 3 becomes "d\x.tif2_c3.tif".
        /// </summary>
        public static string CreateFileName(string pszSource, int col, int row)
        {
            string csFileName = System.IO.Path.GetFileName(pszSource);
            string csDirectoryName = System.IO.Path.GetDirectoryName(pszSource);
            string csExtention = System.IO.Path.GetExtension(csFileName);
            return String.Format("{0}\\{1}{2}_c{3}{4}", csDirectoryName, csFileName, col, row, csExtention);
        }

        public static Status SplitTiffEx(string csDataFile, int cols, int rows)
        {
            if (String.IsNullOrEmpty(csDataFile))
                return Status.BAD_PARAM;

            int nC, nR, nX, nY;
            int nCols, nRows;
            int n = 0;

            try
            {

                Gdal.AllRegister();

                Dataset cDataSet = Gdal.Open(csDataFile, Access.GA_ReadOnly);
                int nXTotal = cDataSet.RasterXSize;
                int nYTotal = cDataSet.RasterYSize;

                Driver cDriver = cDataSet.GetDriver();

                nCols = (int)Math.Round((decimal)nXTotal / cols);
                nRows = (int)Math.Round((decimal)nYTotal / rows);

                int absx = 0;
                int absy = 0;


                nC = 1;
                n = 1;
                nX = 0;
                while (nC <= cols)
                {
                    int nSingleCol = 0;
                    if (nC != cols)
                    {
                        nSingleCol = nCols;
                    }
                    else
                    {
                        nSingleCol = nXTotal - nCols;
                    }

                    nR = 1;
                    nY = 0;
                    while (nR <= rows)
                    {
                        string csOutFileName = CreateFileName(csDataFile, nC, nR);
                        int nSingleRow = 0;
                        if (nR != rows)
                            nSingleRow = nRows;
                        else
                            nSingleRow = nYTotal - nRows;

                        if (absx == 0)
                            absx = nSingleCol;
                        if (absy == 0)
                            absy = nSingleRow;

                        nR++;
                        n++;
                        nY += nSingleRow;
                    }

                    nC++;
                    nX += nSingleCol;
                }

            }
            catch (System.Exception x)
            {
                LastError = "Error on split tiff: " + x.Message;
                return Status.FAIL;
            }
                                    

            return Status.SUCCESS;
        }

        /// <summary>
        /// Fills cData.Value with the value that cData.Info asks for, read from the raster's
        /// projection. Value is set to 0 first, so it stays 0 when no projection string is returned
        /// or another InfoType is asked for.
        /// </summary>
        public static Status GDALInfo(String csFileNameIn, ref AnGdalData cData)
        {
            cData.Value = 0;
            Gdal.AllRegister();

            Dataset cDataSet = Gdal.Open(csFileNameIn, Access.GA_ReadOnly);

            if (cDataSet == null)
            {
                LastError = "Can't open " + csFileNameIn;
                return Status.FAIL;
            }

            string csProjectionRef = cDataSet.GetProjectionRef();
            if (csProjectionRef != null)
            {
                SpatialReference cSpatialReference = new SpatialReference(null);
                // ImportFromWkt returns 0 (OGRERR_NONE) on success. Any other code is reported as
                // FAIL with LastError set.
                if (cSpatialReference.ImportFromWkt(ref csProjectionRef) == 0)
                {
                    string csPrettyWkt;
                    cSpatialReference.ExportToPrettyWkt(out csPrettyWkt, 0);

                    if (cData.Info == InfoType.CENTRAL_MERIDIAN)
                    {
                        // GetProjParm returns its second argument, 0, when the projection has no
                        // central_meridian parameter.
                        cData.Value = cSpatialReference.GetProjParm(AnGdalInfo.CENTRAL_MERIDIAN_PARAM, 0);                        
                    }                     
                }
                else
                {
                    LastError = "Can't get coordinate projection";
                    return Status.FAIL;
                }
            }


            return Status.SUCCESS;
        }

        /// <summary>
        /// Applies the dataset's affine geotransform to a pixel and line position. For example,
        /// with a transform of [500000, 0.5, 0, 4600000, 0, -0.5], pixel (10, 20) maps to X =
        /// 500000 + 5 = 500005 and Y = 4600000 − 10 = 4599990.
        /// </summary>
        static void GDALInfoGetPosition(Dataset ds, Double x, Double y, out Double dfGeoX, out Double dfGeoY)
        {
            dfGeoX = 0;
            dfGeoY = 0;

            double[] padfTransform = new double[6];
            ds.GetGeoTransform(padfTransform);
            dfGeoX = padfTransform[0] + padfTransform[1] * x + padfTransform[2] * y;
            dfGeoY = padfTransform[3] + padfTransform[4] * x + padfTransform[5] * y;
        }

        /// <summary>
        /// Reprojects the input into EPSG:csUtmZone and writes it with a world file. For example,
        /// C:\d\map.tif with "32633" goes through C:\d\map_tmp.tif to C:\d\map_out.tif, with the
        /// world file made by TFW=YES. csUtmZone must be the bare EPSG number, because "EPSG:" is
        /// put in front of it.
        /// </summary>
        public static Status GeoTiff2Twf(string csFileNameIn, string csUtmZone, out string csDataFileOut)
        {
            csDataFileOut = string.Empty;
            if (String.IsNullOrEmpty(csFileNameIn) || String.IsNullOrEmpty(csUtmZone))
                return Status.BAD_PARAM;

            string csInDir = Path.GetDirectoryName(csFileNameIn);
            string csOfileNameNoExtention = Path.GetFileNameWithoutExtension(csFileNameIn);
            string csFinalFolder = Path.Combine(csInDir, csOfileNameNoExtention);
            

            try
            {
                Gdal.AllRegister();
                Dataset cDataSet = Gdal.Open(csFileNameIn, Access.GA_ReadOnly);
                if (cDataSet == null)
                {
                    LastError = "Can't open " + csFileNameIn;
                    return Status.FAIL;
                }          

                string csTmpTestFileWarp = csFinalFolder + "_tmp.tif";
                // The warp writes a tiled temporary GeoTIFF in the target system, which the
                // translate step below then reads.
                GDALWarpAppOptions cWarpOptions = new GDALWarpAppOptions(new string[] { "-t_srs", "EPSG:" + csUtmZone, "-co", "TILED=YES" });


                // The warp wrapper takes an array of native dataset handles. A one-element array
                // holding this dataset's handle is pinned so its address stays fixed while native
                // code reads it.
                IntPtr[] pDataSets = new IntPtr[1];
                pDataSets[0] = Dataset.getCPtr(cDataSet).Handle;

                GCHandle pDataSetsHandle = GCHandle.Alloc(pDataSets, GCHandleType.Pinned);
                IntPtr pDataSetPtr = pDataSetsHandle.AddrOfPinnedObject();

                SWIGTYPE_p_p_GDALDatasetShadow pDataSetGDAL = new SWIGTYPE_p_p_GDALDatasetShadow(pDataSetPtr, false, null);

                // The 1 is the number of source handles in the pinned array.
                Dataset cTmpCreateDataSet = Gdal.wrapper_GDALWarpDestName(csTmpTestFileWarp, 1, pDataSetGDAL, cWarpOptions, null, null);

                csDataFileOut = csFinalFolder + "_out.tif";

                // The TFW=YES creation option makes the GeoTIFF driver write the .tfw beside
                // csDataFileOut.
                GDALTranslateOptions cTranslateOptions = new GDALTranslateOptions(new string[] { "-co", "TFW=YES" });
                

                Dataset cDestTmpDataset = Gdal.wrapper_GDALTranslate(csDataFileOut, cTmpCreateDataSet, cTranslateOptions, null, null);

                // The output is flushed and closed before the temporary dataset it reads from, and
                // every dataset is closed before the temporary file is deleted, so no open handle
                // remains on it.
                cDestTmpDataset.FlushCache();
                cDestTmpDataset.Dispose();
                cTmpCreateDataSet.FlushCache();
                cTmpCreateDataSet.Dispose();
                cDataSet.FlushCache();
                cDataSet.Dispose();

                System.IO.File.Delete(csTmpTestFileWarp);

            }
            catch (System.Exception x)
            {
                LastError = x.Message;
                return Status.FAIL;
            }
            return Status.SUCCESS;

        }

        //unsharp
        public delegate void UnsharpProgressDelegate(int nCur, int nTot);

        /// <summary>
        /// Sharpens each file in the top level of csFolder into csFolder\out with the same name;
        /// cProgress must not be null. Returns FAIL when any file could not be read, sharpened or saved.
        /// </summary>
        public static Int32 UnsharpImage(String csFolder, UnsharpProgressDelegate cProgress)
        {
            if (String.IsNullOrEmpty(csFolder))
                return (Int32)Status.BAD_PARAM;

            // Output goes to an out subfolder. CreateDirectory does nothing when that folder
            // already exists.
            String csOutFolder = csFolder + @"\out\";
            System.IO.Directory.CreateDirectory(csOutFolder);


            // Strength passed to UnsharpMean5x5 for every image.
            float amount = 3;

            List<String> csEnumeratedPath = new List<String>();
            // The file list is taken in full before the loop starts, so nCount is fixed for
            // progress reporting. Because only the top level is searched, files written to out are
            // never picked up again.
            csEnumeratedPath.AddRange(System.IO.Directory.EnumerateFiles(csFolder, "*.*", System.IO.SearchOption.TopDirectoryOnly));

            int nCount = csEnumeratedPath.Count;
            int n = 0;
            Int32 nRet = (Int32)Status.SUCCESS;

            foreach (String csFilename in csEnumeratedPath)
            {
                try
                {
                    n++;
                    // Progress is reported before the file is processed, so it counts a file that
                    // fails as well.
                    cProgress.Invoke(n, nCount);

                    String csName = Path.GetFileName(csFilename);

                    StreamReader reader = new StreamReader(csFilename);
                    // GDI+ reads the bitmap from its stream while it is used, so the reader closes
                    // only after the sharpened copy is saved.
                    Bitmap imgOrgRet = (Bitmap)Bitmap.FromStream(reader.BaseStream, true, true);

                    Bitmap imgUnsharp = ExtBitmap.UnsharpMean5x5(ExtBitmap.CopyToSquareCanvas(imgOrgRet, imgOrgRet.Width), amount);

                    //copy the exif info
                    foreach (var item in imgOrgRet.PropertyIdList)
                        imgUnsharp.SetPropertyItem(imgOrgRet.GetPropertyItem(item));

                    ImageFormat cFormat = null;
                    // A file whose extension is not mapped is still read and sharpened, but it is
                    // not saved and is not counted as a failure.
                    if (GetImageFormatFromExtension(csName, ref cFormat))
                    {
                        StreamWriter w = new StreamWriter(csOutFolder + csName, false);
                        imgUnsharp.Save(w.BaseStream, cFormat);
                        w.Flush();
                        w.Close();
                    }
                    reader.Close();

                    imgOrgRet = null;
                    imgUnsharp = null;

                    GC.Collect();

                }
                catch( System.Exception )
                {
                    // The other files are still sharpened; the result tells that one failed.
                    nRet = (Int32)Status.FAIL;
                }
            }

            return nRet;
        }

        /// <summary>
        /// Compares the extension in upper case, so .jpg and .JPG both match. Only the seven
        /// extensions below are mapped; any other, such as .jpeg, returns false and leaves cFormat
        /// as it was.
        /// </summary>
        private static bool GetImageFormatFromExtension(String csFileName, ref ImageFormat cFormat)
        {
            String csExt = Path.GetExtension(csFileName).ToUpper();
            if (csExt == ".BMP")
            {
                cFormat = ImageFormat.Bmp;
                return true;
            }

            if (csExt == ".JPG")
            {
                cFormat = ImageFormat.Jpeg;
                return true;
            }

            if (csExt == ".TIFF")
            {
                cFormat = ImageFormat.Tiff;
                return true;
            }

            if (csExt == ".TIF")
            {
                cFormat = ImageFormat.Tiff;
                return true;
            }

            if (csExt == ".PNG")
            {
                cFormat = ImageFormat.Png;
                return true;
            }

            if (csExt == ".WMF")
            {
                cFormat = ImageFormat.Wmf;
                return true;
            }

            if (csExt == ".GIF")
            {
                cFormat = ImageFormat.Gif;
                return true;
            }

            return false;
        }

        //ogr
        static CoordinateTransformation m_cTrasform;
        /// <summary>
        /// Transforms a 2D point with the shared m_cTrasform, using z = 0 and dropping the
        /// resulting z. OgrCreateTrasform or OgrCreateTrasformEx must run first, otherwise the null
        /// field throws NullReferenceException.
        /// </summary>
        public static void ApplyTrasform(Double dX, Double dY, out Double dOutX, out Double dOutY)
        {
            dOutX = 0;
            dOutY = 0;
            double[] dArray = new double[3];
            dArray[0] = dX;
            dArray[1] = dY;
            dArray[2] = 0;

            // TransformPoint writes its result back into dArray, which is why the outputs are read
            // from the array afterwards.
            m_cTrasform.TransformPoint(dArray);
            dOutX = dArray[0];
            dOutY = dArray[1];
        }

        /// <summary>
        /// Wraps DecompressEx so that any exception becomes FAIL, with its message in LastError.
        /// </summary>
        public static Status Decompress(string zipPath, string extractPath)
        {
            try
            {
                DecompressEx(zipPath, extractPath);
                return Status.SUCCESS;

            }
            catch (System.Exception x)
            {
                LastError = x.Message;
                return Status.FAIL;
            }
        }

        /// <summary>
        /// Extracts into csExtractPath, or the current directory when it is not given.
        /// </summary>
        public static void DecompressEx(string csZipFile, string csExtractPath = null)
        {
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(csZipFile)))
            {
                // The base path always ends with a separator. Without it, the prefix check below
                // would also accept a sibling such as C:\out2 when the base is C:\out.
                string csBaseDir = Path.GetFullPath(csExtractPath ?? Directory.GetCurrentDirectory());
                if (!csBaseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    csBaseDir += Path.DirectorySeparatorChar;

                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // Resolves each entry name against the base. Any ".." segments are collapsed
                    // here, so the check below sees the real target path.
                    string csEntryPath = Path.GetFullPath(Path.Combine(csBaseDir, theEntry.Name));
                    // An entry that resolves outside the base is skipped. For example, with base
                    // C:\app\, the entry ..\x.dll resolves to C:\x.dll, which does not start with
                    // C:\app\.
                    if (!csEntryPath.StartsWith(csBaseDir, StringComparison.OrdinalIgnoreCase))
                        continue;

                    string directoryName = Path.GetDirectoryName(theEntry.Name);
                    string fileName = Path.GetFileName(theEntry.Name);

                    // Creates the entry's folder tree before writing, including any folders the
                    // archive has no separate entries for.
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(csEntryPath));
                    }

                    // A directory entry has an empty file name, so nothing is written for it
                    // beyond its folder.
                    if (fileName != String.Empty)
                    {
                        using (FileStream streamWriter = File.Create(csEntryPath))
                        {

                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                // Reads return data of the current entry only. A result of 0 marks
                                // the end of that entry, and the outer loop then moves to the next
                                // one.
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs SetVariables with the assembly's folder and ignores the Status it returns.
        /// </summary>
        public static void SetVariablesEx()
        {
            SetVariables(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        }

    }
}
