/*
 * Upload kinds with fixed int values: Reports is 0 and MainModel is 1.
 */
namespace SelvaNo.Common
{
    public enum PanSchemaUploadType : int
    {
        Reports = 0,
        MainModel = 1,
    }
}
