/*
 * File open modes read by CFile.Open, two of them for save data, plus file kind and storage
 * selector response values.
 */
namespace TwoDeeXNA
{
    public enum EOpenMode
    {
        EFileRead,
        EFileWrite,
        EFileReadSaveData,
        EFileWriteSaveData,
        EFileCheckExists
    }

    public enum EFileType
    {
        Standard,
        Zip
    }

    public enum StorageDeviceSelectorEventResponse
    {
        None,
        Prompt,
        Force
    }
}
