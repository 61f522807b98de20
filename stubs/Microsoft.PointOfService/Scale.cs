// Stand-in for Microsoft POS for .NET's Scale: its file holds the gross weight on the platter in
// kilograms, with a '.' decimal point, read at each use.
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.PointOfService
{
    public class Scale : PosCommon
    {
        private decimal _zero;

        internal Scale(string filePath) : base(filePath)
        {
        }

        public decimal TareWeight { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal SalesPrice { get; private set; }

        public decimal ScaleLiveWeight
        {
            get { return GrossWeight() - _zero - TareWeight; }
        }

        public void ZeroScale()
        {
            _zero = GrossWeight();
        }

        public decimal ReadWeight(int timeout)
        {
            var waited = 0;
            decimal weight;
            while ((weight = ScaleLiveWeight) <= 0)
            {
                if (waited >= timeout) throw new PosControlException("No weight within " + timeout + " ms", ErrorCode.Timeout);
                Thread.Sleep(50);
                waited += 50;
            }
            SalesPrice = UnitPrice * weight;
            return weight;
        }

        private decimal GrossWeight()
        {
            return decimal.Parse(File.ReadAllText(FilePath).Trim(), CultureInfo.InvariantCulture);
        }
    }
}
