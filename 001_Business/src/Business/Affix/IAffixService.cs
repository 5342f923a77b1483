/*
 * The contract the attachment controller calls: whole, pieced and chunked uploads, deletion by
 * GUID, read checks by stored name, and piece merging.
 */
using Model;

namespace Business.Affix
{
    public interface IAffixService
    {
        FileURL Upload(UploadDto dto, Microsoft.AspNetCore.Http.IFormCollection file);
        FileURL UploadOK(UploadOKDto dto);
        Result DelFile(DelFileDto dto);
        Result<FileURL> UploadFile(UploadFileDto dto, Microsoft.AspNetCore.Http.IFormFile file);
        bool CanReadAffix(string filename);
        void FileMerge(List<PieceFile> files, string fullName);
    }
}
