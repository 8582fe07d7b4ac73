using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The server's binds, from the downloaded bind.csv: one key a row, then its values.
/// </summary>
public static class Server {
	static Dictionary<string, string[]> binds = new Dictionary<string, string[]>();

	public static void Load () {
		binds = App.ReadCsv( "bind.csv" ).ToDictionary( row => row[0], row => row.Skip( 1 ).ToArray() );
	}

	public static string GetBind ( string key, int index = 0 ) {
		string[] values;
		if( binds.TryGetValue( key, out values ) && index < values.Length ) {
			return values[ index ];
		}
		return string.Empty;
	}
}
