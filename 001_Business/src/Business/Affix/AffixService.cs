/*
 * Stores uploaded attachments in the Affix/file folder under the web root and records each
 * finished file as an Ot_Affix row. Each row holds a new GUID, a group GUID (AFFIXGUID) shared by
 * files sent together, the stored and original names, and the uploading user. Files arrive in
 * three ways: a single form file (Upload), pieces merged after upload (UploadOK calling
 * FileMerge), or ordered chunks appended to one file (UploadFile). DelFile and CanReadAffix look
 * these rows up and compare the stored user ID with ICurrentUserService before deleting or
 * allowing a read. Image extensions get isimg 1 and a display width capped at 300 pixels.
 */
using Business.UtilHelper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Model;

namespace Business.Affix
{
    public class AffixService : IAffixService
    {
        private readonly FDbcontext _fDbContext;
        private readonly ICurrentUserService _currentUserService;
        private readonly IWebHostEnvironment _webHostEnvironment;

        public AffixService(FDbcontext fDbContext, 
                            ICurrentUserService currentUserService, IWebHostEnvironment webHostEnvironment)
        {
            _fDbContext = fDbContext;
            _currentUserService = currentUserService;
            _webHostEnvironment = webHostEnvironment;
        }

        /// <summary>
        /// Saves only the first file in the form, naming it after the original base name plus a
        /// timestamp suffix. The database row is written only when issmall is "1". Otherwise the
        /// caller gets the names and URL, but id and affixguid stay unset.
        /// </summary>
        public FileURL Upload(UploadDto dto, IFormCollection formCollection)
        {
            FileURL r = new FileURL();
            string wwwroot = Path.Combine(_webHostEnvironment.WebRootPath, "Affix", "file");
            if (!Directory.Exists(wwwroot))
            {
                Directory.CreateDirectory(wwwroot);
            }
            // With no files, nothing is written and the returned FileURL keeps its default values.
            if (formCollection.Files != null && formCollection.Files.Count > 0)
            {
                string ifSmall = dto.issmall;
                string affixGuid = dto.affixguid;
                // An empty group GUID starts a new group; a given one attaches this file to an
                // existing group.
                if (string.IsNullOrEmpty(affixGuid))
                {
                    affixGuid = Guid.NewGuid().ToString();
                }

                IFormFile file = formCollection.Files[0];
                string fileext = Path.GetExtension(file.FileName);
                // The timestamp format yields 18 digits (4+2+2+2+2+2+4). For example, "report.pdf"
                // becomes "report_" followed by those digits and ".pdf".
                string filename = String.Format("{0}{1}", Path.GetFileNameWithoutExtension(file.FileName) + "_" + DateTime.Now.ToString("yyyyMMddhhmmssffff"), fileext);
                string fn = Path.Combine(wwwroot, filename);
                using (var stream = new FileStream(fn, FileMode.Create))
                {
                    file.CopyTo(stream);
                }
                r.currname = filename;
                r.origname = Path.GetFileName(file.FileName);
                // The URL uses backslashes and is relative to the web root, matching the folder
                // the file was written to.
                r.url = "\\Affix\\file\\" + filename;
                r.isimg = 0;
                r.ext = fileext;
                if (ifSmall == "1")
                {
                    // The extension comparison is exact, so ".JPG" keeps isimg 0. The width is the
                    // real pixel width clipped to 300: 1024 becomes 300, while 120 stays 120.
                    if (fileext == ".gif" || fileext == ".jpg" || fileext == ".jpeg" || fileext == ".bmp" || fileext == ".png")
                    {
                        r.isimg = 1;
                        System.Drawing.Bitmap img = new System.Drawing.Bitmap(fn);
                        r.width = img.Size.Width;
                        if (r.width > 300)
                        {
                            r.width = 300;
                        }
                        img.Dispose();
                    }
                    Ot_Affix ot_affix = new Ot_Affix();
                    ot_affix.GUID = Guid.NewGuid().ToString();
                    ot_affix.AFFIXGUID = affixGuid;
                    ot_affix.CURNAME = filename;
                    ot_affix.ORINAME = r.origname;
                    ot_affix.THUNAME = string.Empty;
                    ot_affix.USERID = _currentUserService.GetCurrentUserID();
                    ot_affix.ADDTIME = DateTime.Now;
                    ot_affix.EDITTIME = DateTime.Now;

                    // If the insert fails, id and affixguid stay unset and no message is filled
                    // in.
                    Fdb.Model.ExecuteResult er = _fDbContext.Ot_Affix.Insert(ot_affix);
                    if (er.Success == true)
                    {
                        r.id = ot_affix.GUID;
                        r.affixguid = affixGuid;
                    }
                }

            }
            return r;
        }

        /// <summary>
        /// Finishes a pieced upload. fnames lists the piece paths separated by '|'. Each path is
        /// relative to the web root, uses backslashes, and its file name starts with the piece
        /// index followed by '_'. The pieces are sorted, merged into one new file and removed by
        /// FileMerge, then one row is inserted. status is 1 on success, and 0 with a message after
        /// a failed insert or any exception. Empty fnames or fullname return the default object.
        /// </summary>
        public FileURL UploadOK(UploadOKDto dto)
        {
            FileURL r = new FileURL();
            try
            {
                string fnames = dto.fnames;
                string fullName = dto.fullname;
                string affixGuid = dto.affixguid;
                if (string.IsNullOrEmpty(affixGuid))
                {
                    affixGuid = Guid.NewGuid().ToString();
                }
                #region 参数校验

                if (string.IsNullOrEmpty(fnames) || string.IsNullOrEmpty(fullName))
                {
                    return r;
                }
                #endregion
                string[] fileArr = fnames.Split('|');
                if (fileArr.Length == 0)
                {
                    return r;
                }
                List<PieceFile> pieceFiles = new List<PieceFile>();
                foreach (string f in fileArr)
                {
                    string[] arrTemp = f.Split('\\');
                    // For example, "\Affix\file\3_part" splits to the last segment "3_part",
                    // giving index 3. A name without a numeric prefix makes Convert.ToInt32 throw,
                    // which the catch turns into status 0.
                    int index = Convert.ToInt32(arrTemp[arrTemp.Length - 1].Split('_')[0]);
                    PieceFile item = new PieceFile();
                    item.Index = index;
                    item.FileName = f;
                    pieceFiles.Add(item);
                }
                // Sorting by index rather than by position in fnames keeps the bytes in order. For
                // example, "2_a|0_a|1_a" is merged as 0, 1, 2.
                pieceFiles = pieceFiles.OrderBy(p => p.Index).ToList();

                string wwwroot = _webHostEnvironment.WebRootPath;
                string fileext = Path.GetExtension(fullName);
                r.ext = fileext;
                r.origname = fullName;
                // The merged file is named the same way as in Upload, from the base name the
                // client sent plus a timestamp. The folder is not created here, so it must already
                // exist.
                string filename = String.Format("{0}{1}", Path.GetFileNameWithoutExtension(fullName) + "_" + DateTime.Now.ToString("yyyyMMddhhmmssffff"), fileext);
                fullName = Path.Combine(wwwroot, "Affix", "file", filename);
                FileMerge(pieceFiles, fullName);
                r.currname = filename;
                r.url = "\\Affix\\file\\" + filename;
                if (fileext == ".gif" || fileext == ".jpg" || fileext == ".jpeg" || fileext == ".bmp" || fileext == ".png")
                {
                    r.isimg = 1;
                    System.Drawing.Bitmap img = new System.Drawing.Bitmap(fullName);
                    r.width = img.Size.Width;
                    if (r.width > 300)
                    {
                        r.width = 300;
                    }
                    img.Dispose();
                }
                Ot_Affix ot_affix = new Ot_Affix();
                ot_affix.GUID = Guid.NewGuid().ToString();
                ot_affix.AFFIXGUID = affixGuid;
                ot_affix.CURNAME = filename;
                ot_affix.ORINAME = r.origname;
                ot_affix.THUNAME = string.Empty;
                ot_affix.USERID = _currentUserService.GetCurrentUserID();
                ot_affix.ADDTIME = DateTime.Now;
                ot_affix.EDITTIME = DateTime.Now;

                Fdb.Model.ExecuteResult er = _fDbContext.Ot_Affix.Insert(ot_affix);
                // On a failed insert the merged file stays on disk, and the database message is
                // returned with status 0.
                if (er.Success == false)
                {
                    r.status = 0;
                    r.msg = er.ResultString;

                    return r;
                }

                r.status = 1;
                r.id = ot_affix.GUID;
                r.affixguid = affixGuid;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing piece reported by FileMerge, becomes status 0
                // with the full exception text in msg.
                r.status = 0;
                r.msg = ex.ToString();
            }

            return r;
        }

        /// <summary>
        /// Validates every piece before writing anything: each path must resolve inside Affix/file
        /// and exist, otherwise it throws naming the piece. It then creates or overwrites fullName
        /// and appends the pieces in list order. Each piece is deleted right after it is copied, so
        /// an error partway through leaves the earlier pieces gone and the target incomplete.
        /// </summary>
        public void FileMerge(List<PieceFile> files, string fullName)
        {
            // An empty list throws instead of producing an empty file.
            if (files.Count <= 0)
            {
                throw new Exception("文件列表为空");
            }

            string wwwroot = _webHostEnvironment.WebRootPath;
            foreach (PieceFile f in files)
            {
                // Leading backslashes are trimmed and the separators converted so Path.Combine
                // treats the name as relative. GetFullPath then resolves any ".." segments before
                // the prefix test.
                string piece = Path.GetFullPath(Path.Combine(wwwroot, f.FileName.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar)));
                // The appended separator means the path must lie below the folder, not in a
                // sibling folder whose name begins the same way.
                if (!piece.StartsWith(Path.GetFullPath(Path.Combine(wwwroot, "Affix", "file")) + Path.DirectorySeparatorChar) || !System.IO.File.Exists(piece))
                {
                    throw new Exception(String.Format("文件{0}不存在", f.FileName));
                }
            }

            // The copy buffer is 102400 bytes.
            byte[] buffer = new byte[1024 * 100];

            using (FileStream fileStream = new FileStream(fullName, FileMode.Create))
            {
                int len = 0;
                FileStream fileStream_piece = null;
                for (int i = 0; i < files.Count; i++)
                {
                    string f = Path.Combine(wwwroot, files[i].FileName.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
                    fileStream_piece = new FileStream(f, FileMode.Open);
                    while ((len = fileStream_piece.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, len);
                    }
                    fileStream_piece.Close();

                    // The piece is removed only after all of its bytes have been written to the
                    // target.
                    System.IO.File.Delete(f);
                }

            }
        }

        /// <summary>
        /// Deletes one row by its GUID, then its stored file. A missing GUID gives an error. A row
        /// that does not exist and a row owned by another user get the same not-found message, so
        /// callers cannot tell the two apart. The file is removed only if the row delete succeeds,
        /// and Success and ErrorString mirror that delete.
        /// </summary>
        public Result DelFile(DelFileDto dto)
        {
            Result r = new Result();
            try
            {
                string GUID = dto.GUID;
                if (string.IsNullOrEmpty(GUID))
                {
                    r.Success = false;
                    r.ErrorString = "缺少参数！";
                    return r;
                }
                Ot_Affix ot_affix = _fDbContext.Ot_Affix.Fetch(new Ot_Affix { GUID = GUID });

                if (ot_affix == null)
                {
                    r.Success = false;
                    r.ErrorString = "未找到！";
                    return r;
                }

                if (ot_affix.USERID != _currentUserService.GetCurrentUserID())
                {
                    r.Success = false;
                    r.ErrorString = "未找到！";
                    return r;
                }

                Fdb.Model.ExecuteResult er = _fDbContext.Ot_Affix.Delete(ot_affix);
                if (er.Success == true)
                {
                    string fn = Path.Combine(_webHostEnvironment.WebRootPath, "Affix", "file", ot_affix.CURNAME);
                    if (System.IO.File.Exists(fn))
                    {
                        System.IO.File.Delete(fn);
                    }
                }
                r.Success = er.Success;
                r.ErrorString = er.ResultString;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            return r;
        }

        /// <summary>
        /// Each call writes one chunk to Affix/file as base name, '_', affixguid and extension.
        /// Index 0 creates or truncates the file and later indexes append, so chunks must arrive in
        /// order with the same filename and affixguid. For example, "photo.png" with affixguid "g1"
        /// goes to photo_g1.png.
        /// </summary>
        public Result<FileURL> UploadFile(UploadFileDto dto, IFormFile file)
        {
            Result<FileURL> r = new Result<FileURL>();
            r.Data = new List<FileURL>();
            FileURL f = new FileURL();
            string pieceTotal = dto.piecetotal;
            string pieceIndex = dto.pieceindex;
            string affixGuid = dto.affixguid;
            string fileName = dto.filename;
            try
            {
                int intPieceTotal = pieceTotal.ToInt();
                int intPieceIndex = pieceIndex.ToInt();
                string wwwroot = Path.Combine(_webHostEnvironment.WebRootPath, "Affix", "file");
                if (!Directory.Exists(wwwroot))
                {
                    Directory.CreateDirectory(wwwroot);
                }
                #region 参数校验

                // Rejects a missing or empty chunk, missing counts or name, and an index that is
                // not below the total. For example, a total of 3 allows indexes 0, 1 and 2.
                if (file == null || file.Length == 0 || string.IsNullOrEmpty(pieceTotal) ||
                    string.IsNullOrEmpty(pieceIndex) || string.IsNullOrEmpty(fileName) ||
                    intPieceIndex >= intPieceTotal)
                {
                    r.Success = false;
                    r.ErrorString = "参数不合法！";
                    return r;
                }

                // A new group GUID is made only for the first chunk.
                if (string.IsNullOrEmpty(affixGuid) && intPieceIndex == 0)
                {
                    affixGuid = Guid.NewGuid().ToString();
                }
                #endregion
                string fsExtension = System.IO.Path.GetExtension(fileName);
                //文件都用类似"xxx_xxx.ext"文件名保存
                string fileSaveFullName = Path.Combine(wwwroot, System.IO.Path.GetFileName(System.IO.Path.GetFileNameWithoutExtension(fileName) + "_" + affixGuid + fsExtension));
                // If a row for this stored name already exists under another user, the chunk is
                // refused so their file is not written to.
                Ot_Affix saved = _fDbContext.Ot_Affix.Fetch(new Ot_Affix { CURNAME = System.IO.Path.GetFileName(fileSaveFullName) });
                if (saved != null && saved.USERID != _currentUserService.GetCurrentUserID())
                {
                    r.Success = false;
                    r.ErrorString = "参数不合法！";
                    return r;
                }

                using (System.IO.FileStream fs = new FileStream(fileSaveFullName, intPieceIndex == 0 ? System.IO.FileMode.Create : System.IO.FileMode.Append))
                {
                    file.CopyTo(fs);
                }
                // Only the last chunk (index total-1) records the finished file. status 200 means
                // recorded, 500 means the insert failed, and 201 means a chunk was accepted with
                // more to come.
                if (intPieceIndex == intPieceTotal - 1)
                {
                    f.currname = System.IO.Path.GetFileName(fileSaveFullName);
                    f.origname = fileName;
                    f.url = "\\Affix\\file\\" + f.currname;
                    f.isimg = 0;
                    f.ext = fsExtension;
                    if (fsExtension == ".gif" || fsExtension == ".jpg" || fsExtension == ".jpeg" || fsExtension == ".bmp" || fsExtension == ".png")
                    {
                        f.isimg = 1;
                        System.Drawing.Bitmap img = new System.Drawing.Bitmap(fileSaveFullName);
                        f.width = img.Size.Width;
                        if (f.width > 300)
                        {
                            f.width = 300;
                        }
                        img.Dispose();
                    }

                    Ot_Affix ot_affix = new Ot_Affix();
                    ot_affix.GUID = Guid.NewGuid().ToString();
                    ot_affix.AFFIXGUID = affixGuid;
                    ot_affix.CURNAME = f.currname;
                    ot_affix.ORINAME = f.origname;
                    ot_affix.THUNAME = string.Empty;
                    ot_affix.USERID = _currentUserService.GetCurrentUserID();
                    ot_affix.ADDTIME = DateTime.Now;
                    ot_affix.EDITTIME = DateTime.Now;

                    Fdb.Model.ExecuteResult er = _fDbContext.Ot_Affix.Insert(ot_affix);
                    if (er.Success == true)
                    {
                        f.id = ot_affix.GUID;
                        f.affixguid = affixGuid;
                        f.status = 200;
                    }
                    else
                    {
                        f.status = 500;
                    }


                }
                else
                {
                    f.status = 201;
                }
                r.Data.Add(f);
                // Success is true whenever the chunk was written, even if the insert failed; the
                // outcome is in f.status.
                r.Success = true;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            return r;
        }

        /// <summary>
        /// Looks for a row matching both the stored name and the current user's ID; if none is
        /// found, it returns false.
        /// </summary>
        public bool CanReadAffix(string filename)
        {
            Ot_Affix d = _fDbContext.Ot_Affix.Fetch(new Ot_Affix { CURNAME = filename, USERID = _currentUserService.GetCurrentUserID() });
            if (d == null)
            {
                return false;
            }
            return true;
        }
    }
}
