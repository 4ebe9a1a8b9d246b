/*
 * Unit preferences struct that pairs PowerUnits with TuningUnits and is copied by value.
 */
namespace Dalvotra.Models.User
{
    public struct UnitSettings
    {
        public PowerUnits powerUnits;
        public TuningUnits tuningUnits;
    }
}
