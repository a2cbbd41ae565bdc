/*
 * Declares hooks around file and album changes: before and after add, update and conversion;
 * before insert; file delete and upload; and DelteAlbum, NewAlbum and UpdateAlbum. The two
 * conversion hooks take their own argument types, and the rest take IVDataEventArgs.
 */
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.CMS {
    public interface IIVEventFactory {
        void DeleteFile(IVDataEventArgs eventArgs);
        void UploadFile(IVDataEventArgs eventArgs);
        void BeforeAddFile(IVDataEventArgs eventArgs);
        void AfterAddFile(IVDataEventArgs eventArgs);
        void BeforeUpdateFile(IVDataEventArgs eventArgs);
        void AfterUpdateFile(IVDataEventArgs eventArgs);
        void DelteAlbum(IVDataEventArgs eventArgs);
        void NewAlbum(IVDataEventArgs eventArgs);
        void UpdateAlbum(IVDataEventArgs eventArgs);
        void BeforeInsertFile(IVDataEventArgs eventArgs);
        void BeforeConversion(IVBeforeConversionEventArgs args);
        void AfterConversion(IVAfterConversionEventArgs args);
    }
}
