public static class User {
	// 言語ファイル (lang_ja.csv)
	public static string languageFile = "ja";
}
