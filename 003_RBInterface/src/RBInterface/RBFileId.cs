/*
 * Holds a fixed set of resource type codes for files as public static strings: sixteen consecutive
 * eight-digit codes from eDefault to eMarzipano, plus one descriptive text for a type that has no
 * code.
 */
namespace RBInterface
{
    #region Enumerated
    /// <summary>
    /// Tipologie di ResourceType di riferimento per la confiugrazione dei files su RealBIM.
    /// </summary>

    public class RBFileId
    {
        #region Definizioni globali
        static public string eDefault = "10000001";
        static public string eCloud = "10000002";
        static public string eImage = "10000003";
        static public string eImage360 = "10000004";
        static public string eDoc = "10000005";
        static public string eXls = "10000006";
        static public string ePpt = "10000007";
        static public string eDae = "10000008";
        static public string ePdf = "10000009";
        static public string eTxt= "10000010";
        static public string eCode = "10000011";
        static public string eZip = "10000012";
        static public string eDrc = "10000013";
        static public string eOrtho = "10000014";
        static public string eVideo = "10000015";
        static public string eMarzipano = "10000016";
        /// <summary>
        /// Unlike the fields above, this holds a description rather than an eight-digit code.
        /// </summary>
        static public string eUndef = "Not existent type";
        #endregion Definizioni globali
    };

    #endregion Enumerated
}
