// The tests reach the dispatcher, the event filter and the event records.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
