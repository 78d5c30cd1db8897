namespace AnPtCloudEngine
{
    /// <summary>
    /// Strongly-typed resource class for the embedded Poisson executables.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class ExeResources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal ExeResources()
        {
        }

        /// <summary>
        /// Cached ResourceManager instance used by this class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("AnPtCloudEngine.ExeResources", typeof(ExeResources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture for resource lookups.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// PoissonRecon executable bytes.
        /// </summary>
        internal static byte[] PoissonRecon
        {
            get
            {
                return (byte[])ResourceManager.GetObject("PoissonRecon", resourceCulture);
            }
        }

        /// <summary>
        /// SurfaceTrimmer executable bytes.
        /// </summary>
        internal static byte[] SurfaceTrimmer
        {
            get
            {
                return (byte[])ResourceManager.GetObject("SurfaceTrimmer", resourceCulture);
            }
        }
    }
}
