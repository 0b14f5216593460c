// Stand-in for the SimpleJSON library: the game only imports its namespace.
namespace SimpleJSON { static class NamespaceOnly { } }
