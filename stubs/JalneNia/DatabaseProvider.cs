// Stand-in for the maker's JalneNia.DatabaseProvider library (not available here): the
// project's database access, built on the SLib.TDData.Core stand-in.
using SLib.TDData.Core;

namespace JalneNia.DatabaseProvider
{
    public class DataBaseAccess : TDDBCore
    {
        public DataBaseAccess(IDBSettings settings) : base(settings) { }
    }
}
