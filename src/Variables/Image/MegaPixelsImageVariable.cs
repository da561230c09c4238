/*
 * Reports an image's pixel count in millions, rounded to one decimal place, as text. When the
 * image has no properties it reports failure with empty content.
 */
using System;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.Image
{
    [ClassName("Megapixels")]
    [ClassOrder(3)]
    [ClassGroupName("Image")]
    public class MegaPixelsImageVariable : ImageVariable
    {
        public MegaPixelsImageVariable()
        {
            Type = VariableType.SystemCreated;

            Id = new Guid("497B8DDB-2551-4AFE-9579-B1C0DB71FD21");
        }

        protected override bool GetImageVariable(TagLib.Image.File imageFile, out string content)
        {
            if (imageFile.Properties != null)
            {
                // 10e5f is one million, so 4032 × 3024 = 12,192,768 pixels gives 12.2.
                var megapixels = Math.Round((imageFile.Properties.PhotoHeight * imageFile.Properties.PhotoWidth / 10e5f), 1);

                // Formats with CurrentUICulture, so the decimal mark follows the user's interface
                // language, as in 12,2.
                content = megapixels.ToString(System.Globalization.CultureInfo.CurrentUICulture);
                return true;
            }
            content = String.Empty;
            return false;
        }


        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
