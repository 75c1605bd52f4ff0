// Stand-in for the maker's units library (Solribex.Mathematics): the units this project passes, as
// plain values.
namespace Solribex.Mathematics.Model.Dimensions
{
    public readonly record struct Percent(float Value);
}

namespace Solribex.Mathematics.Model.Dimensions.Length
{
    public readonly record struct Metre(double Value);
}

namespace Solribex.Mathematics.Model.Dimensions.Time
{
    public readonly record struct Minute(float Value);

    public readonly record struct Second(float Value);

    public readonly record struct Millisecond(float Value);
}

namespace Solribex.Mathematics.Model.Dimensions.Speed
{
    public readonly record struct KilometrePerHour(float Value);

    public readonly record struct MetrePerSecond(float Value);

    public static class Conversion
    {
        public static MetrePerSecond ToMetrePerSecond(KilometrePerHour speed) => new(speed.Value * 1000 / 3600);
    }
}
