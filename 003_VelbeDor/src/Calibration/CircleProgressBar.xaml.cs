/*
 * Draws a circular progress arc into myCycleProcessBar1 by rebuilding one clockwise arc geometry
 * each time CurrentValue is set, where 1.0 means a full turn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelbeDor.Calibration
{
    /// <summary>
    /// CircleProgressBar.xaml 的交互逻辑
    /// </summary>
    public partial class CircleProgressBar : UserControl
    {
        public CircleProgressBar()
        {
            InitializeComponent();
        }

        public double CurrentValue
        {
            set { SetValue(value); }
        }

void SetValue(double percentValue)
{
    double angle = percentValue * 360;

    // The arc starts at (centerX, centerY), the top of the circle, so the true centre is (17, 17);
    // every branch adds radius to centerY for that reason.
    double radius = 14; // 放小半径
    double centerX = 17;     // 放小后的中心 X
    double centerY = 3;      // 放小后的中心 Y

    double pointX = 0;
    double pointY = 0;
    bool isLargeArc = false;

    // Each quadrant measures clockwise from the top: 0.25 gives 90 degrees, radian 0, so the end
    // point is (31, 17), the rightmost point.
    if (angle <= 90)
    {
        double radian = (90 - angle) * Math.PI / 180;
        pointX = centerX + Math.Cos(radian) * radius;
        pointY = centerY + radius - Math.Sin(radian) * radius;
    }
    else if (angle <= 180)
    {
        double radian = (angle - 90) * Math.PI / 180;
        pointX = centerX + Math.Cos(radian) * radius;
        pointY = centerY + radius + Math.Sin(radian) * radius;
    }
    else if (angle <= 270)
    {
        // Past 180 degrees the clockwise sweep covers more than half the circle, so the large-arc
        // flag must be set or the short arc would be drawn.
        isLargeArc = true;
        double radian = (angle - 180) * Math.PI / 180;
        pointX = centerX - Math.Sin(radian) * radius;
        pointY = centerY + radius + Math.Cos(radian) * radius;
    }
    else if (angle < 360)
    {
        isLargeArc = true;
        double radian = (angle - 270) * Math.PI / 180;
        pointX = centerX - Math.Cos(radian) * radius;
        pointY = centerY + radius - Math.Sin(radian) * radius;
    }
    else
    {
        // An arc ending on its start point draws nothing, so a full turn ends 0.001 left of the
        // top instead.
        isLargeArc = true;
        pointX = centerX - 0.001;
        pointY = centerY;
    }

    Point endPoint = new Point(pointX, pointY);
    Size arcSize = new Size(radius, radius);
    SweepDirection direction = SweepDirection.Clockwise;

    ArcSegment arcSegment = new ArcSegment(endPoint, arcSize, 0, isLargeArc, direction, true);

    PathSegmentCollection pathSegments = new PathSegmentCollection();
    pathSegments.Add(arcSegment);

    PathFigure figure = new PathFigure();
    figure.StartPoint = new Point(centerX, centerY);
    figure.Segments = pathSegments;

    PathFigureCollection figures = new PathFigureCollection();
    figures.Add(figure);

    PathGeometry geometry = new PathGeometry();
    geometry.Figures = figures;

    myCycleProcessBar1.Data = geometry;

    // Only an exact full turn is closed, by re-parsing the geometry's text with a close command
    // appended.
    if (angle == 360)
    {
        myCycleProcessBar1.Data = Geometry.Parse(myCycleProcessBar1.Data + " z");
    }
}

    }
}
