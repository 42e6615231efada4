using System.ComponentModel;

namespace ZenroLia.ViewModels;

/// <summary>
/// 空间定位页的一行偏移值；Name 为 VrPoseSettings 的属性名（如 LeftXOffsetPosition）。
/// </summary>
public sealed class PoseValueRow(string name, string axis) : INotifyPropertyChanged
{
    private float _value;

    public string Name { get; } = name;

    public string Axis { get; } = axis;

    public float Value
    {
        get => _value;
        set
        {
            _value = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
