namespace FileJugglerCore.FileSystem
{
    public static class FileType
    {
        public static string GetFileTypeName(FileTypes fileType)
        {
            switch (fileType)
            {
                case FileTypes.Video:
                    return "Video";
                case FileTypes.Audio:
                    return "Audio";
                case FileTypes.Image:
                    return "Image";
                case FileTypes.Compressed:
                    return "Compressed";
                case FileTypes.Document:
                    return "Document";
                case FileTypes.Program:
                    return "Program";
                default:
                    return "Unknown";
            }
        }

        public static string GetFileTypeName(string extension)
        {
            return GetFileTypeName(GetFileType(extension));
        }

        /// <summary>
        /// Get the file type by the extension
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static FileTypes GetFileType(string extension)
        {
            extension = extension.Trim('.').ToLower();

            switch (extension)
            {
                //Video
                case "3g2":
                case "3gp":
                case "asf":
                case "asx":
                case "avi":
                case "flv":
                case "f4v":
                case "mov":
                case "mkv":
                case "mp4":
                case "m4v":
                case "mpg":
                case "rm":
                case "qt":
                case "srt":
                case "ts":
                case "vob":
                case "wmv":
                    return FileTypes.Video;
                //Audio
                case "aif":
                case "aiff":
                case "aifc":
                case "flac":
                case "mp3":
                case "mpa":
                case "m4a":
                case "m4p":
                case "ogg":
                case "ra":
                case "wav":
                case "wma":
                    return FileTypes.Audio;
                //Images
                case "jpg":
                case "jpeg":
                case "tif":
                case "tiff":
                case "png":
                case "gif":
                case "bmp":
                case "webp":
                case "tga":
                case "psd":
                case "xcf":
                case "ai":
                case "epd":
                case "ps":
                case "svg":
                case "3fr": // Hasselblad Raw Image File
                case "ari": // Arri Raw Image File
                case "arw": // Sony digital camera raw image file
                case "bay": // Casio Camera Raw Image File
                case "crw": // Camera Raw Image Format
                case "cr2": // Canon Digital Camera Raw Image File
                case "cap": // Phase One Camera Raw Image File
                case "dcs": // Kodak Digital Camera Raw Image File
                case "dcr": // Kodak Digital Camera Raw Image File
                case "dng": // Adobe Digital Camera Raw Image File
                case "drf": // Kodak Digital Camera Raw Image File
                case "eip": // Phase One Camera Raw Image File
                case "erf": // Digital Camera Raw Image File
                case "fff": // Imacon Raw Camera Image File
                case "iiq": // Phase One Camera Raw Image File
                case "k25": // Kodak Digital Camera Raw Image File
                case "kdc": // Kodak Digital Camera Raw File
                case "mef": // Raw Image Format for Mamiya and Phase One Cameras
                case "mos": // Kodak Digital Camera Raw Image File
                case "mrw": // Sony Digital Camera Raw Image File
                case "nef": // Nikon Digital Camera Raw Image File
                case "nrw": // Nikon Digital Camera Raw Image File
                case "obm": // Olympus Raw Image File
                case "orf": // Olympus Raw Image File
                case "pef": // Pentax Digital Camera Raw Image File
                case "ptx": // Pentax Digital Camera Raw Image File
                case "pxn": // Kodak Digital Camera Raw Image File
                case "r3d": // Red Camera RAW File
                case "raf": // Fujifilm Raw Image File
                case "raw": // Camera Raw Image File
                case "rwl": // Leica Digital Camera Raw Image File
                case "rw2": // Panasonic Digital Camera Raw Image File
                case "rwz": // Raw Image Exposure File (ACR Camera Raw plug-in)
                case "sr2": // Sony Raw Format
                case "srf": // Sony Digital Camera Raw Image File
                case "srw": // Samsung Camera Raw Image File
                case "x3f": // Sigma Digital Camera Raw Image File
                    return FileTypes.Image;
                //Compressed
                case "7z":
                case "bz2":
                case "deb":
                case "gz":
                case "pkg":
                case "rar":
                case "rpm":
                case "sit":
                case "sitx":
                case "tar":
                case "zip":
                case "zipx":
                case "wim":
                    return FileTypes.Compressed;
                //Documents
                case "doc":
                case "docx":
                case "log":
                case "msg":
                case "odt":
                case "pages":
                case "rtf":
                case "pdf":
                case "tex":
                case "txt":
                case "wpd":
                case "wps":
                case "ppt":
                case "pptx":
                case "xls":
                case "xlsx":
                    return FileTypes.Document;
                //Programs
                case "msi":
                case "exe":
                case "com":
                case "bat":
                    return FileTypes.Program;

                default:
                    //Multipart zip etc
                    if (extension.Length == 3)
                    {
                        if ((extension[0] == 'r' || extension[0] == 'R'))
                        {
                            int result;
                            if (int.TryParse(extension.Substring(1), out result) == true)
                            {
                                return FileTypes.Compressed; //Yep Filename.r19 etc
                            }
                        }
                    }

                    break;
            }

            //Done
            return FileTypes.Unknown;
        }
    }
}
