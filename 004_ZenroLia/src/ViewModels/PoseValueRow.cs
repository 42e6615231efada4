using System.ComponentModel;

namespace ZenroLia.ViewModels;

/// <summary>
/// One offset value row of the spatial position page; Name is the VrPoseSettings property name (such as
/// LeftXOffsetPosition).
/// </summary>
public sealed class PoseValueRow : INotifyPropertyChanged
{
    private float _value;

    public PoseValueRow(string name, string axis)
    {
        Name = name;
        Axis = axis;
    }

    public string Name { get; }

    public string Axis { get; }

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
