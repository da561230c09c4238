/*
 * Base for variables that read one value from an audio file's metadata. GetContentProtected first
 * loads the tag into the hasTag and tag fields through GetTag, then asks the subclass's
 * GetAudioContent for a string, and succeeds only when that string is not null. Tags are read only
 * for .mp3 files (ID3v2) and .flac files (FLAC metadata), with the extension compared
 * case-insensitively. A parsed tag is cached per file under the key "AudioTag".
 */
using System;
using System.IO;

namespace FileJugglerCore.Variables.Audio
{
    public abstract class AudioVariable : Variable
    {
        /// <summary>
        /// Reset to false at the start of each GetTag call, so a tag left over from an earlier file
        /// is never used for the current one.
        /// </summary>
        private bool hasTag;
        private TagLib.Tag tag;
        protected abstract string GetAudioContent(TagLib.Tag tag);
        protected abstract string GetDefault();

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            GetTag(ruleFileInformation);

            if (hasTag)
            {
                Content = GetAudioContent(tag);

                // An empty string counts as content; only null means the tag lacks the field.
                return Content != null;
            }

            // Any other extension, or a read failure, ends here with no content.
            return false;
        }

        /// <summary>
        /// The cache is checked first so the file is not parsed again. The read time is stored with
        /// the cached tag. On any read failure and for an unsupported extension hasTag is false.
        /// </summary>
        private void GetTag(RuleFileInformation ruleFileInformation)
        {
            this.hasTag = false;
            var cache = new FileInformationCache<TagLib.Tag>(ruleFileInformation.FileInfo, "AudioTag");
            if (cache.HasCachedItem == true)
            {
                this.tag = cache.CachedItem;
                this.hasTag = true;
            }
            else
            {
                if (ruleFileInformation.Extension != null && ruleFileInformation.Extension.ToLower() == ".mp3")
                {
                    try
                    {
                        var fileInfo = new FileInfo(ruleFileInformation.FullName);
                        var audioFile = new TagLib.Mpeg.AudioFile(fileInfo.FullName);
                        // Passing false asks TagLib not to create a tag that is absent from the
                        // file.
                        tag = audioFile.GetTag(TagLib.TagTypes.Id3v2, false);

                        // The tag is cached together with the file's last write time, not the time
                        // it was read.
                        cache.SetCache(tag, fileInfo.LastWriteTime);

                        this.hasTag = true;
                    }
                    catch
                    {
                        this.hasTag = false;
                    }
                }
                else if (ruleFileInformation.Extension != null && ruleFileInformation.Extension.ToLower() == ".flac")
                {
                    try
                    {
                        var fileInfo = new FileInfo(ruleFileInformation.FullName);
                        var audioFile = new TagLib.Flac.File(fileInfo.FullName);
                        tag = audioFile.GetTag(TagLib.TagTypes.FlacMetadata, false);

                        cache.SetCache(tag, fileInfo.LastWriteTime);

                        this.hasTag = true;
                    }
                    catch
                    {
                        this.hasTag = false;
                    }
                }
            }
        }
    }
}
