/*
 * Internal callback that receives a snapshot image and an inner error message string.
 */
using System.Drawing;

namespace Teltera.AdHoc
{
    internal delegate void SnapshotReadyCallback(Image snapshot, string innerErrorMsg);
}
