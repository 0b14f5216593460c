// Stand-in for the ExitGames Photon client library's Hashtable (the match server is not rebuilt):
// the key/value table that room and player properties travel in.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object> { }
}
