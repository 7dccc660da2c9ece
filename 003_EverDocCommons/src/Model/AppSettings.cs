using AbCommons.Models;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using EverDocCommons.Model.Enums;

namespace EverDocCommons.Model {
    /// <summary>
    /// アプリケーションの保存設定項目.
    /// </summary>
    public class AppSettings : BaseSettings {
        /// <summary>
        /// メイン画面のコンテンツ枠の幅.
        /// </summary>
        public double MainContentWidth { get; set; } = CommonsAppConstants.DefaultWidth;
        /// <summary>
        /// 他の端末から取得したドキュメントをアプリケーション起動時にダウンロードするか否か.
        /// </summary>
        public bool DownloadMobileDocumentsAtStartup { get; set; } = true;
        /// <summary>
        /// モバイル端末からドキュメントを取り込むための機能の機能紹介を表示するか否か.
        /// </summary>
        public bool ShowMobileFeatureIntroduction { get; set; } = true;
        /// <summary>
        /// 再スキャンの確認ダイアログを表示するか否か.
        /// </summary>
        public bool ShowRescanDialog { get; set; }
        /// <summary>
        /// アプリケーションデータフォルダの移行確認ダイアログを表示するかどうか.
        /// </summary>
        public bool ShowMigrationDialog { get; set; }
        /// <summary>
        /// 詳細画面のコンテンツ枠の幅.
        /// </summary>
        public double DetailContentWidth { get; set; }
        /// <summary>
        /// 他端末からのインポート対象ファイルの保存先フォルダのパス.
        /// </summary>
        public string MobileTargetDataSource { get; set; }
        /// <summary>
        /// モバイル端末取込み機能で使用する UUID の値.
        /// </summary>
        public string Mobile_UUID { get; set; }
        /// <summary>
        /// 埋め込み画像をOCRに含めるかどうか.
        /// </summary>
        public bool OcrEmbeddedImages { get; set; }
        /// <summary>
        /// XDW 変換時に物理プリンターを使用するかどうか.
        /// </summary>
        public bool UsePhysicalPrinter { get; set; }
        /// <summary>
        /// アプリケーションで使用するフォルダー.
        /// </summary>
        public string LibraryFolder { get; set; }
        /// <summary>
        /// キュー監視間隔(秒).
        /// </summary>
        public int QueryInterval { get; set; } = CommonsAppConstants.MinimumInterval;
        /// <summary>
        /// デスクトップにアプリケーションへのショートカットを生成するか否か.
        /// </summary>
        public bool CreateDesktopLink { get; set; } = true;
        /// <summary>
        /// XDW 変換時に使用するデフォルトプリンター.
        /// </summary>
        public string DefaultPrinter { get; set; }
        /// <summary>
        /// スキャン時にデフォルト設定として使用するファイルフォーマットを取得または設定します
        /// </summary>
        public ScanFileFormat SelectedFileFormat { get; set; }
        /// <summary>
        /// お気に入りに登録されているスキャナー名一覧を取得または設定します
        /// </summary>
        public IEnumerable<string> FavoriteScanners { get; set; } = Enumerable.Empty<string>();
        /// <summary>
        /// モバイル連携サービスのベースアドレス.
        /// </summary>
        public string MobileServiceAddress { get; set; } = "https://mobile.example/api/v1/";

        /// <summary>
        /// 保存先のファイルパスを指定して AppSettings を作成します.
        /// </summary>
        public AppSettings(string path) : base(path) {
        }

        /// <summary>
        /// AppSettings の作成.
        /// </summary>
        public AppSettings() {
        }

        /// <summary>
        /// 指定したファイルパスに保存された JSON ファイルを読み込んで AppSettings のインスタンスを作成します.
        /// </summary>
        /// <param name="filePath">起動設定ファイルのパスを指定します.</param>
        /// <returns>作成したインスタンス.</returns>
        public static AppSettings Load(string filePath) {
            // Delegates to the generic loader on BaseSettings, so the file's JSON is read into an
            // AppSettings instance. Any property the file omits keeps the initializer default
            // declared above, such as DefaultWidth for MainContentWidth, MinimumInterval for
            // QueryInterval and an empty favourite scanner list. The three true-by-default flags
            // therefore stay on for files written before they existed. Renaming a property stops
            // earlier saved values from reaching it, because the old key no longer matches.
            return Load<AppSettings>(filePath);
        }
    }
}
