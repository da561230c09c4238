/*
 * Reports an image's width in pixels as text. When the image has no properties it reports failure
 * with empty content.
 */
using System;
using FileJugglerCore.Attributes;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.Image
{
    [ClassName("Width")]
    [ClassOrder(1)]
    [ClassGroupName("Image")]
    public class WidthImageVariable : ImageVariable
    {
        public WidthImageVariable()
        {
            Type = VariableType.SystemCreated;

            Id = new Guid("95DE5C5E-116A-4495-80A5-1989DE30111F");
        }


        protected override bool GetImageVariable(TagLib.Image.File imageFile, out string content)
        {
            if (imageFile.Properties != null)
            {
                // Uses ToString with no culture given, so the width appears as plain digits such
                // as 4032.
                content = imageFile.Properties.PhotoWidth.ToString();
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
}
