// Stand-in for Stan's Assets' ISN_NSDateComponents (iOS NSDateComponents): a plain holder of calendar fields.
namespace SA.iOS.Foundation
{
    public class ISN_NSDateComponents
    {
        public int Year, Month, Day, Hour, Minute, Second;
        public override string ToString() { return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", Year, Month, Day, Hour, Minute, Second); }
    }
}
