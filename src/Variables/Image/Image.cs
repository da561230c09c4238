/*
 * Image metadata variables read through TagLib. ImageVariable gets a TagLib.Image.File for the
 * rule's file, either from the FileInformationCache entry named "ImageProperties" or by opening
 * the file. It passes that object to the subclass's GetImageVariable, stores the out string as
 * Content, and returns whether a value was found. Each subclass supplies a fixed Guid and the
 * attributes that name, group and order it.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace FileJugglerCore.Variables.Image
{
    #region Image variables

    [Attributes.ClassName("Height")]
    [Attributes.ClassOrder(2)]
    [Attributes.ClassGroupName("Image")]
    public class HeightImageVariable : ImageVariable
    {
        public HeightImageVariable()
        {
            Type = VariableType.SystemCreated;
            // The Guid is fixed so that rule strings referring to this variable as |guid| keep
            // resolving to it.
            Id = new Guid("8917C525-C3CD-4359-BDD8-5EB0C2CC06B2");
        }

        protected override bool GetImageVariable(TagLib.Image.File imageFile, out string content)
        {
            // Fails only when the file has no Properties; a height of zero is still reported as
            // "0" with success.
            if (imageFile.Properties != null)
            {
                content = imageFile.Properties.PhotoHeight.ToString();
                return true;
            }
            content = "";
            return false;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Attributes.ClassName("Longitude")]
    [Attributes.ClassOrder(6)]
    [Attributes.ClassGroupName("Image")]
    public class LongitudeImageVariable : ImageVariable
    {
        public LongitudeImageVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("9504276C-FA2F-47F8-B282-0F08F8E3A8D6");
        }

        protected override bool GetImageVariable(TagLib.Image.File imageFile, out string content)
        {
            // With no longitude tag, Content becomes an empty string and the variable reports no
            // content.
            if (!imageFile.ImageTag.Longitude.HasValue)
            {
                content = "";
                return false;
            }

            // At this point the value is known to be present, so Content is the number's default
            // ToString text.
            content = imageFile.ImageTag.Longitude.HasValue ? imageFile.ImageTag.Longitude.Value.ToString() : null;

            return true;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Attributes.ClassName("Latitude")]
    [Attributes.ClassOrder(5)]
    [Attributes.ClassGroupName("Image")]
    public class LatitudeImageVariable : ImageVariable
    {
        public LatitudeImageVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("814432F2-5BE0-4091-BC24-6F2C003976EE");
        }

        protected override bool GetImageVariable(TagLib.Image.File imageFile, out string content)
        {
            // Same pattern as longitude: a missing latitude gives empty content and false.
            if (!imageFile.ImageTag.Latitude.HasValue)
            {
                content = "";
                return false;
            }

            content = imageFile.ImageTag.Latitude.HasValue ? imageFile.ImageTag.Latitude.Value.ToString() : null;

            return true;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Also implements IDateVariable, so date conditions can use the raw Date rather than the
    /// formatted text.
    /// </summary>
    [Attributes.ClassName("Date taken")]
    [Attributes.ClassOrder(4)]
    [Attributes.ClassGroupName("Image")]
    [Attributes.VariableConditionType(typeof(Conditions.DateVariableCondition))]
    public class DateTakenImageVariable : ImageVariable, IDateVariable
    {
        /// <summary>
        /// Date is per-file state that only GetImageVariable sets, so it is kept out of XML
        /// serialization.
        /// </summary>
        [XmlIgnore]
        public System.DateTime Date { get; private set; }

        public DateTakenImageVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("6ACB1CA6-EDF4-41AC-A2E4-B2C627E0BBD9");
        }


        protected override bool GetImageVariable(TagLib.Image.File imageFile, out string content)
        {
            if (!imageFile.ImageTag.DateTime.HasValue)
            {
                content = "";
                return false;
            }

            // The raw value goes into Date for date comparisons, and Content gets the
            // FilenameSafeDate text so it can appear in file names.
            this.Date = imageFile.ImageTag.DateTime.Value;
            content = FileSystem.PathHelper.FilenameSafeDate(imageFile.ImageTag.DateTime.Value);
            return true;
        }

        public override object Clone()
        {
            // A shallow copy also carries over the Date and Content from the last file read.
            return MemberwiseClone();
        }
    }

    public abstract class ImageVariable : Variable
    {
        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            TagLib.Image.File imageFile = null;

            // The cache is looked up by this file's FileInfo and the "ImageProperties" name.
            var cache = new FileInformationCache<TagLib.Image.File>(ruleFileInformation.FileInfo, "ImageProperties");
            if (cache.HasCachedItem)
            {
                imageFile = cache.CachedItem;
            }
            else
            {
                try
                {
                    // TagLib chooses the file type; "as" gives null for non-image files, and any
                    // exception from unsupported or unreadable files is swallowed. Both cases
                    // return false and leave Content unchanged.
                    TagLib.File tagFile = TagLib.File.Create(ruleFileInformation.FullName);
                    imageFile = tagFile as TagLib.Image.File;
                }
                catch
                {
                }
            }

            if (imageFile != null)
            {
                var result = GetImageVariable(imageFile, out var content);
                // Content is set even when the subclass returns false, which gives it that
                // subclass's empty string.
                Content = content;
                return result;
            }

            return false;
        }

        protected abstract bool GetImageVariable(TagLib.Image.File imageFile, out string contents);
    }
    #endregion
}
