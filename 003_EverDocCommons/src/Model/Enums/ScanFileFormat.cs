namespace EverDocCommons.Model.Enums;

/// <summary>
/// 画像ファイルのフォーマット形式を表します
/// </summary>
public enum ScanFileFormat
{
    /// <summary>
    /// Order sets the underlying values, and JPEG, being zero, is the default.
    /// </summary>
    JPEG,
    PDF
}
