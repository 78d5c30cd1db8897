using System;
using System.IO;
using System.Text;

namespace AnPtCloudEngine
{


    /// <summary>
    /// .LAS converter to mesh.
    /// </summary>
    public static class AnLAS2Mesh
    {
        /// <summary>
        /// Progress is reported once every this many valid points read, not points written.
        /// </summary>
        public const int THRESHOLD_CALLBACK_POINTS = 100000; //Each Threshold callback progress.
       

        /// <summary>
        /// Convert a .LAS in .PLY format. Ply contain points coordinates, points normals and colors if available.
        /// </summary>
        /// <param name="cLAS">Input .LAS file.</param>
        /// <param name="csFileNameOut">Output .PLY file.</param>
        /// <param name="nMaxPoints">Max points required (will decimated using the best ratio).
        /// If 0 or less (default) always convert all points available.</param>
        /// <returns>Engine status.</returns>
        public static AnPtCloudEngineStatus ConvertToPLYCloudPoints(LASFile cLAS, string csFileNameOut, long nMaxPoints = -1, AnOperationCallback cProgressCallback = null)
        {
            try {
                //Validate:
                AnPtCloudEngineStatus status = ValidationUtil.ValidateLAS(cLAS);
                if (status != AnPtCloudEngineStatus.Success)
                    return status;

                status = ValidationUtil.ValidateString(csFileNameOut);
                if (status != AnPtCloudEngineStatus.Success)
                    return AnPtCloudEngineStatus.InvalidFileOut;

                Encoding cEnc = Encoding.ASCII;

                long nPoints = 0;
                // Clamps the request to 1..PointsCount. The zero check also keeps the division
                // below from dividing by zero, as long as the file has points.
                if (nMaxPoints <= 0)
                    nMaxPoints = cLAS.PointsCount;
                if (cLAS.PointsCount < nMaxPoints)
                    nMaxPoints = (int)cLAS.PointsCount;

                // Keeps every nRate-th point. For example, 1,000,000 points with a maximum of
                // 300,000 gives nRate=3 and 333,333 points declared in the header.
                int nRate = nMaxPoints > 0 ? (int)(cLAS.PointsCount / nMaxPoints) : 1; //Points rate to points saved.
                //Points count real saved:
                int nPointsCount = (int)(cLAS.PointsCount / nRate);

                using (StreamWriter f = new StreamWriter(csFileNameOut, false, cEnc))
                {
                    //Write headers:
                    f.Write(String.Format(PLYFile.PLY_HEADER, nPointsCount.ToString().PadRight(10)));

                    IntPtr pPoint = cLAS.Reader.GetNextPoint();
                    while (pPoint != IntPtr.Zero)
                    {

                        // Invalid points are skipped and not counted; the header is written again
                        // below with the number of points written.
                        if (LibLAS.NativeLibLAS.LASPoint_IsValid(pPoint) != 1)
                        {
                            pPoint = cLAS.Reader.GetNextPoint();
                            continue;
                        }
                        nPoints += 1;

                        if (nPoints % nRate == 0)
                        {

                            //Write point:
                            LibLAS.LASPoint p = new LibLAS.LASPoint(pPoint);
                            float px = (float)((p.X - cLAS.Min.x) / cLAS.Scale.x);
                            float py = (float)((p.Y - cLAS.Min.y) / cLAS.Scale.y);
                            float pz = (float)((p.Z - cLAS.Min.z) / cLAS.Scale.z);
                            Color c = Color.FromLASColor(p.Color);
                            // Each point gets the fixed normal 0 0 -1 to fill the normal columns
                            // of PLY_HEADER; real normals are not available here. Coordinates are
                            // shifted so that the minimum corner becomes the origin.
                            f.WriteLine(String.Format("{0} {1} {2} 0 0 -1 {3}", px.ToStr(), py.ToStr(), pz.ToStr(), c.ToString()));
                        }

                        if(nPoints % THRESHOLD_CALLBACK_POINTS == 0 && cProgressCallback != null)
                            cProgressCallback("Writing the PLY cloud...", nPoints, cLAS.PointsCount);

                        pPoint = cLAS.Reader.GetNextPoint();
                    }
                    f.Flush();
                    f.BaseStream.Seek(0, SeekOrigin.Begin);
                    f.Write(String.Format(PLYFile.PLY_HEADER, (nPoints / nRate).ToString().PadRight(10)));
                    f.Flush();
                }
                return AnPtCloudEngineStatus.Success;
            }
            catch (Exception e)
            {
                ErrorMngr.LastError = e;
                return AnPtCloudEngineStatus.Error;
            }
        }

        /// <summary>
        /// Three steps: LAS to a point cloud (cached per model and point limit), PoissonRecon to a
        /// first-pass mesh, then SurfaceTrimmer to the output file. A failure before trimming
        /// clears every temp file, cached ones included.
        /// </summary>
        public static AnPtCloudEngineStatus ConvertToPLYMesh(LASFile cLAS, PoissonExportationParams cExportParams, string csFileNameOut, long nMaxPoints = -1, uint nTrim = AnPtCloudEngine.DEF_SURFACETRIMMER_TRIM, uint nSmooth = AnPtCloudEngine.DEF_SURFACETRIMMER_SMOOTH, AnOperationCallback cProgressCallback = null)
        {
            AnPtCloudEngineStatus s = ValidationUtil.ValidateString(csFileNameOut);
            if (s != AnPtCloudEngineStatus.Success)
                return AnPtCloudEngineStatus.InvalidFileOut;

            // nMaxPoints is part of the cache key, so clouds built with different limits do not
            // reuse each other's file.
            string csTempCloud = cLAS.ModelName + nMaxPoints + "_cloud.ply";
            string csTempMesh = cLAS.ModelName + "_mesh_1st_pass.ply";
            string csTempCloudPath = AnTempFileMngr.GetTempFile(csTempCloud, true);
            if (csTempCloudPath == null)
                return AnPtCloudEngineStatus.Error;

            if (cProgressCallback != null)
                cProgressCallback("Preparing to convert LAS in PLY cloud...", 0, 100);

            //Extract PLY cloud points with poisson requirements to build a good mesh:
            if (!File.Exists(csTempCloudPath))
                s = AnLAS2Mesh.ConvertToPLYCloudPoints(cLAS, csTempCloudPath, nMaxPoints, cProgressCallback);
            if (s != AnPtCloudEngineStatus.Success)
            {
                AnTempFileMngr.ClearAllTempFiles(true);
                return s;
            }
              

            //////////////////////////////////////////////////////////////////////////////////
            //Extract PLY polygon mesh using Poisson Reconstruction surface algorithm:
            if (cProgressCallback != null)
                cProgressCallback("Converting PLY cloud to PLY mesh, this can take few minutes...", 33, 100);

            string csTempMeshPath = AnTempFileMngr.GetTempFile(csTempMesh, false);
            if (csTempMeshPath == null)
            {
                AnTempFileMngr.ClearAllTempFiles(true);
                return AnPtCloudEngineStatus.Error;
            }  

            s = AnPtCloudEngine.RunPoissonRecon(csTempCloudPath, csTempMeshPath, cExportParams);
            if (s != AnPtCloudEngineStatus.Success)
            {
                AnTempFileMngr.ClearAllTempFiles(true);
                return s;
            }

            ////////////////////////////////////////////////////////////////////////////////
            //Trimming & Optimization PLY mesh using Poisson Recon surface trimmer algorithm:
            if (cProgressCallback != null)
                cProgressCallback("Trimming the PLY surface...", 66, 100);

            // The trimmer reads the mesh built by PoissonRecon and writes the final file. Its
            // status is returned, but the temp files are cleared either way.
            s = AnPtCloudEngine.RunSurfaceTrimmer(csTempMeshPath, csFileNameOut, false, nTrim, nSmooth);

            //Clear temp cloud files (without diskcache):
            if (cProgressCallback != null)
                cProgressCallback("Process completed with status: " + s +". Clear cache...", 99, 100);

            // Not forced, so the cached cloud is kept for the next conversion of the same model
            // while the first-pass mesh is deleted.
            AnTempFileMngr.ClearAllTempFiles();
            return s;
        }
    }
}
