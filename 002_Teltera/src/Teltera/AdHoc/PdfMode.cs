/*
 * Seven PDF modes, from EOPDF as 0 to Client as 6; an unset field reads EOPDF.
 */
namespace Teltera.AdHoc
{
    public enum PdfMode
    {
        EOPDF,
        PhantomJs,
        iTextSharp,
        EvoPdf,
        EvoPdfAzureCloudService,
        Custom,
        Client
    }
}
