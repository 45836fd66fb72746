/*
 * Shared drawing constants: disk radius, cell size and grid-line half thickness in drawing units,
 * plus colors for each player's disks and empty cells.
 */
using Teigha.Colors;

namespace HostMgdReversi
{
    static class Constants
    {
        public const double counter_radius = 22f;
        public const short gridstep = 50;
        public const short linehight = 5;

        public static readonly Color HumanColor = Color.FromRgb(6, 108, 190);
        public static readonly Color PcColor = Color.FromRgb(0, 0, 0);
        public static readonly Color CellColor = Color.FromColorIndex(ColorMethod.ByAci, 252);
    }
}
