/*
 * Contract for an asynchronous scan that returns the scanned text.
 */
using System.Threading.Tasks;

namespace NorteVel
{
    public interface IQrCodeScanningService
    {
        Task<string> ScanAsync();
    }
}
