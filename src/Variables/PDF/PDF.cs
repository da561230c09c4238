/*
 * PDF document-information variables read with Docotic.Pdf. PdfInfoVariable loads a PdfInfo,
 * either from the cache entry named "PdfInfo" or by opening files with a .pdf extension, and
 * caches it together with the file's LastWriteTime. Each subclass then picks one field from it
 * through GetPdfContent. Content is null when no info is found, and success means the chosen field
 * produced a non-empty string.
 */
using BitMiracle.Docotic.Pdf;
using System;
using System.IO;

namespace FileJugglerCore.Variables.PDF
{
    #region PdfInfo variables

    // a pdf must be valid to have PdfInfo properties

    /// <summary>
    /// Represents the Title metadata of a PDF file
    /// </summary>
    [Attributes.ClassName("Title")]
    [Attributes.ClassGroupName("PDF Properties")]
    [Attributes.ClassOrder(2)]
    [Attributes.VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class PdfTitleVariable : PdfInfoVariable
    {
        public PdfTitleVariable() : base()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("542D9296-F094-4DC9-B1B0-BD1979421D19");
        }

        /// <summary>
        /// Title can be null or empty, and then GetContentProtected reports no content.
        /// </summary>
        protected override string GetPdfContent(PdfInfo pdfInfo)
        {
            return pdfInfo.Title;
        }
    }

    /// <summary>
    /// Represents the Subject metadata of a PDF file
    /// </summary>
    [Attributes.ClassName("Subject")]
    [Attributes.ClassGroupName("PDF Properties")]
    [Attributes.ClassOrder(1)]
    [Attributes.VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class PdfSubjectVariable : PdfInfoVariable
    {
        public PdfSubjectVariable() : base()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("6688EEF8-32BC-4425-B5C0-3C1EDBDC4E90");
        }
        protected override string GetPdfContent(PdfInfo pdfInfo)
        {
            // Returns the Subject field; a missing value gives null and so no content.
            return pdfInfo.Subject;
        }
    }

    /// <summary>
    /// Represents the Producer metadata of a PDF file
    /// </summary>
    [Attributes.ClassName("Producer")]
    [Attributes.ClassGroupName("PDF Properties")]
    [Attributes.ClassOrder(6)]
    [Attributes.VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class PdfProducerVariable : PdfInfoVariable
    {
        public PdfProducerVariable() : base()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("28434020-0048-4AEC-B4A3-A11E83F8A16A");
        }

        protected override string GetPdfContent(PdfInfo pdfInfo)
        {
            // Returns the Producer field as stored in the document information.
            return pdfInfo.Producer;
        }
    }

    /// <summary>
    /// Represents the Keywords metadata of a PDF file
    /// </summary>
    [Attributes.ClassName("Keywords")]
    [Attributes.ClassGroupName("PDF Properties")]
    [Attributes.ClassOrder(3)]
    [Attributes.VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class PdfKeywordsVariable : PdfInfoVariable
    {
        public PdfKeywordsVariable() : base()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("202D8F84-805F-4795-8A9C-8D3BF3411ED3");
        }

        protected override string GetPdfContent(PdfInfo pdfInfo)
        {
            // Keywords are returned as one stored string, without being split.
            return pdfInfo.Keywords;
        }
    }

    /// <summary>
    /// Represents the Creation Date metadata of a PDF file
    /// </summary>
    [Attributes.ClassName("Creation date")]
    [Attributes.ClassGroupName("PDF Properties")]
    [Attributes.ClassOrder(7)]
    public class PdfCreationDateVariable : PdfInfoVariable
    {
        /// <summary>
        /// Unlike the text fields above, the two date variables carry no VariableConditionType
        /// attribute.
        /// </summary>
        public PdfCreationDateVariable() : base()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("C998980E-FA2B-4C27-A99F-0984EED8A040");
        }

        protected override string GetPdfContent(PdfInfo pdfInfo)
        {
            // A missing creation date returns null, which makes the variable report no content.
            if (!pdfInfo.CreationDate.HasValue)
            {
                return null;
            }
            // Formatted as four-digit year, month and day joined by hyphens, so the text sorts in
            // date order and contains no path-illegal characters.
            return pdfInfo.CreationDate.Value.ToString("yyyy-MM-dd");
        }
    }

    /// <summary>
    /// Represents the Modified Date metadata of a PDF file
    /// </summary>
    [Attributes.ClassName("Modified date")]
    [Attributes.ClassGroupName("PDF Properties")]
    [Attributes.ClassOrder(8)]
    public class PdfModifiedDateVariable : PdfInfoVariable
    {
        public PdfModifiedDateVariable() : base()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("778F67E6-7011-45F7-A4E1-20B3494B3B7D");
        }

        protected override string GetPdfContent(PdfInfo pdfInfo)
        {
            // A missing modification date returns null, so the variable reports no content.
            if (!pdfInfo.ModifiedDate.HasValue)
            {
                return null;
            }
            // Uses the same yyyy-MM-dd layout as the creation date.
            return pdfInfo.ModifiedDate.Value.ToString("yyyy-MM-dd");
        }
    }

    /// <summary>
    /// Represents the Creator metadata of a PDF file
    /// </summary>
    [Attributes.ClassName("Creator")]
    [Attributes.ClassGroupName("PDF Properties")]
    [Attributes.ClassOrder(5)]
    [Attributes.VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class PdfCreatorVariable : PdfInfoVariable
    {
        public PdfCreatorVariable() : base()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("16E6AD13-FF2B-4060-B016-FEC4D754FBB2");
        }

        protected override string GetPdfContent(PdfInfo pdfInfo)
        {
            // Returns the Creator field; null or empty means no content.
            return pdfInfo.Creator;
        }
    }

    /// <summary>
    /// Represents the Author metadata of a PDF file
    /// </summary>
    [Attributes.ClassName("Author")]
    [Attributes.ClassGroupName("PDF Properties")]
    [Attributes.ClassOrder(4)]
    [Attributes.VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class PdfAuthorVariable : PdfInfoVariable
    {
        public PdfAuthorVariable() : base()
        {
            Type = VariableType.SystemCreated;
            Id = new Guid("B482C2B8-2B89-4E33-8165-DA4391BB4D14");
        }

        protected override string GetPdfContent(PdfInfo pdfInfo)
        {
            // Returns the Author field; null or empty means no content.
            return pdfInfo.Author;
        }
    }



    public abstract class PdfInfoVariable : Variable
    {
        /// <summary>
        /// Instance state passed from GetPdfInfo to GetContentProtected; hasPdfInfo is reset on
        /// each load, so a stale pdfInfo from an earlier file is never used.
        /// </summary>
        bool hasPdfInfo;
        PdfInfo pdfInfo;

        /// <summary>
        /// Derived classes should implement this method to populate its content
        /// </summary>
        /// <param name="pdfInfo"></param>
        /// <returns></returns>
        protected abstract string GetPdfContent(PdfInfo pdfInfo);

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            // Must run before the hasPdfInfo check, since it sets both fields for this file.
            GetPdfInfo(ruleFileInformation.FileInfo);

            // Cleared first, so a file without PdfInfo has no content.
            Content = null;
            if (hasPdfInfo)
            {
                Content = GetPdfContent(pdfInfo);
            }

            return !string.IsNullOrEmpty(Content);
        }

        void GetPdfInfo(FileInfo fileInfo)
        {
            // Reset first, so a cache miss or a failed open leaves the flag false for this file.
            hasPdfInfo = false;
            var cache = new FileInformationCache<PdfInfo>(fileInfo, "PdfInfo");
            if (cache.HasCachedItem)
            {
                pdfInfo = cache.CachedItem;
                hasPdfInfo = true;
                return;
            }

            var ext = fileInfo.Extension;
            // Lower-casing lets ".PDF" and ".Pdf" match too; files without the .pdf extension are
            // never opened.
            ext = ext.ToLower();
            if (ext == ".pdf")
            {
                try
                {
                    // The using block disposes the document after Info is read; only the PdfInfo
                    // reference is kept.
                    using (PdfDocument pdfDocument = new PdfDocument(fileInfo.FullName))
                    {
                        if (pdfDocument.Info != null)
                        {
                            pdfInfo = pdfDocument.Info;
                            // The cached info is stored with the file's LastWriteTime.
                            cache.SetCache(pdfInfo, fileInfo.LastWriteTime);
                            hasPdfInfo = true;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A shallow copy also carries over pdfInfo, hasPdfInfo and Content.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    #endregion
}
