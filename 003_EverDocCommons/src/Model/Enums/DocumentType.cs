namespace EverDocCommons.Model.Enums {

    /// <summary>
    /// 文書ファイルの種類.
    /// </summary>
    public enum DocumentType {
        /// <summary>
        /// None.
        /// </summary>
        None = 4,
        /// <summary>
        /// PDF 文書.
        /// </summary>
        Pdf = 0,
        /// <summary>
        /// MS Word (97-2003) 文書.
        /// </summary>
        Doc = 1,
        /// <summary>
        /// MS Word (2007-) 文書.
        /// </summary>
        Docx = 2,
        /// <summary>
        /// Rtf 文書.
        /// </summary>
        Rtf = 3,
        /// <summary>
        /// MS Excel (97-2003) 文書.
        /// </summary>
        Xls = 14,
        /// <summary>
        /// MS Excel (2007-) 文書.
        /// </summary>
        Xlsx = 15,
        /// <summary>
        /// Ods 文書.
        /// </summary>
        Ods = 13,
        /// <summary>
        /// Odt 文書.
        /// </summary>
        Odt = 5,
        /// <summary>
        /// Gif 文書.
        /// </summary>
        Gif = 6,
        /// <summary>
        /// PNG 文書.
        /// </summary>
        Png = 7,
        /// <summary>
        /// JPEG 文書.
        /// </summary>
        Jpg = 8,
        /// <summary>
        /// JPEG 文書.
        /// </summary>
        Jpeg = 9,
        /// <summary>
        /// BMP 文書.
        /// </summary>
        Bmp = 10,
        /// <summary>
        /// TXT 文書.
        /// </summary>
        Txt = 11
    }
}
