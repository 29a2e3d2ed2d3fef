namespace Melrotro.Core.Motion;

/// A damped spring: Response is the period in seconds, DampingFraction 1 is critical damping.
public sealed record Spring(double Response, double DampingFraction)
{
    public static Spring Smooth(double duration) => new(duration, 1);

    public double Stiffness => Math.Pow(2 * Math.PI / Response, 2);
    public double Damping => 4 * Math.PI * DampingFraction / Response;
}

/// The island's springs.
public static class NotchMotion
{
    public static Spring Open { get; } = new(0.42, 0.8);
    public static Spring Close { get; } = new(0.36, 1);
    public static Spring Peek { get; } = new(0.3, 0.75);
    public static Spring Content { get; } = new(0.32, 1);
    public static Spring ContentOut { get; } = new(0.2, 1);
    public static Spring Tab { get; } = new(0.3, 0.86);
    public static Spring Press { get; } = new(0.2, 0.7);
}

/// One animated number, moved toward its target by a spring each frame.
public sealed class SpringValue(double value = 0)
{
    private const double Rest = 0.001;
    private double velocity;
    private Spring spring = NotchMotion.Content;

    public double Value { get; private set; } = value;
    public double Target { get; private set; } = value;
    public bool IsMoving => Math.Abs(Target - Value) > Rest || Math.Abs(velocity) > Rest;

    public void Snap(double target)
    {
        Value = Target = target;
        velocity = 0;
    }

    public void AnimateTo(double target, Spring with)
    {
        Target = target;
        spring = with;
    }

    /// True while the value still moves after this step.
    public bool Advance(double seconds)
    {
        if (!IsMoving)
        {
            Snap(Target);
            return false;
        }
        // Small fixed steps keep a stiff spring stable over a long frame.
        for (double left = Math.Min(seconds, 0.1); left > 0; left -= 1.0 / 240)
        {
            double step = Math.Min(left, 1.0 / 240);
            velocity += (spring.Stiffness * (Target - Value) - spring.Damping * velocity) * step;
            Value += velocity * step;
        }
        return IsMoving;
    }
}

/// Springs by key, made on first use and kept until forgotten.
public sealed class MotionRegistry
{
    private readonly Dictionary<string, SpringValue> values = new(StringComparer.Ordinal);

    /// The key's current value on its way to <paramref name="target"/>; a new key starts at
    /// <paramref name="from"/>, or at the target itself.
    public double Value(string key, double target, Spring spring, double? from = null)
    {
        if (!values.TryGetValue(key, out var value))
            values[key] = value = new SpringValue(from ?? target);
        value.AnimateTo(target, spring);
        return value.Value;
    }

    public void Forget(string key) => values.Remove(key);

    public bool Advance(double seconds)
    {
        bool moving = false;
        foreach (var value in values.Values) moving |= value.Advance(seconds);
        return moving;
    }
}
