namespace EverDocCommons.Model.Enums;

/// <summary>
/// Microsoft Office 変換の実行結果コード
/// </summary>
public enum MicrosoftOfficeConverterResult {
    /// <summary>
    /// 実行結果コード 0.
    /// </summary>
    Unknown,
    /// <summary>
    /// 実行結果コード 1.
    /// </summary>
    Success,
    /// <summary>
    /// 実行結果コード 2.
    /// </summary>
    Failure,
    /// <summary>
    /// 実行結果コード 3.
    /// </summary>
    PasswordProtected
}
