/*
 * Shows a direction needle and signal rings for locating a device. Sensor readings and the
 * location setters all lead into UpdateCompassRotation. It runs at most once per 100 ms, computes
 * the great-circle bearing from CurrentLocation to the target, subtracts the device heading, and
 * hands the result to RotateNeedleTo for an animated turn along the shorter arc. Rssi and Distance
 * each redraw the same ring canvas, so whichever was set last decides how many rings show. The
 * sensor is set up in the constructor, and its handler is detached when the control unloads.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using Windows.Devices.Sensors;
using PRIDARA.WinUI.FindMyDevice.Models;
using CompassSensor = Windows.Devices.Sensors.Compass;

namespace PRIDARA.WinUI.FindMyDevice.Components;

public sealed partial class Compass : UserControl
{
    private readonly ILogger<Compass> _logger;
    private CompassSensor _compass;
    /// <summary>
    /// Starts at -110, the bottom of the RSSI range used by DrawRings, so it maps to zero rings.
    /// </summary>
    private int rssi = -110;
    /// <summary>
    /// MaxValue is clamped to 1000 by CalculateNormalizedValue, which also yields zero rings.
    /// </summary>
    private double distance = double.MaxValue;
    /// <summary>
    /// Stays 0.0 when no sensor exists; becomes null only if a sensor reading carries no heading at
    /// all.
    /// </summary>
    private double? currentHeading = 0.0;
    private Coordinate targetLocation = null;
    private Coordinate currentLocation = null;
    /// <summary>
    /// Last angle handed to the animation; NormalizeAngle can push it outside 0–360, for example to
    /// 370.
    /// </summary>
    private double lastAngle = 0;
    private DateTime _lastUpdate = DateTime.MinValue;

    public Compass()
    {
        InitializeComponent();
        Unloaded += Compass_Unloaded;
        _logger = App.Services.GetRequiredService<ILogger<Compass>>();
        SetUpCompass();
    }

    private void SetUpCompass()
    {
        // With no compass sensor the needle element is hidden and currentHeading keeps its initial
        // 0.0.
        _compass = CompassSensor.GetDefault();
        if (_compass is not null)
        {
            _compass.ReportInterval = _compass.MinimumReportInterval;
            _compass.ReadingChanged += _compass_ReadingChanged;
            var reading = _compass.GetCurrentReading();
            currentHeading = (reading?.HeadingTrueNorth ?? reading?.HeadingMagneticNorth);
        }
        else
        {
            CompassPoint.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            return;
        }
    }

    private void _compass_ReadingChanged(CompassSensor sender, CompassReadingChangedEventArgs args)
    {
        // ReadingChanged arrives off the UI thread, so the heading update and rotation are queued
        // onto the dispatcher; true north is preferred when the sensor supplies it.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
        {
            currentHeading = (args.Reading.HeadingTrueNorth ?? args.Reading.HeadingMagneticNorth);
            UpdateCompassRotation();
        });
    }

    public string TargetLocation
    {
        get => targetLocation.ToString();
        set
        {
            // An unparseable string keeps the previous target, but rotation is still re-run.
            if (Coordinate.TryParse(value, out Coordinate coordinate))
            {
                targetLocation = coordinate;
            }
            OnTargetLocationChanged();
        }
    }
    public Coordinate CurrentLocation
    {
        set
        {
            currentLocation = value;
            OnTargetLocationChanged();
        }
    }

    public int Rssi
    {
        get => rssi;
        set
        {
            rssi = value;
            // Stronger signal gives more rings: -60 or above fills all eight, -110 or below shows
            // none.
            DrawRings(rssi, -60, -110, true);
        }
    }

    public double Distance
    {
        get => distance;
        set
        {
            distance = value;
            // Closer targets give more rings, on a log scale from 0 (all eight) to 1000 (none).
            DrawRings(distance, 1000, 0);
        }
    }

    private void OnTargetLocationChanged()
    {
        UpdateCompassRotation();
    }

    /// <summary>
    /// 指南针指针旋转实现
    /// </summary>
    private void UpdateCompassRotation()
    {
        if ((DateTime.Now - _lastUpdate).TotalMilliseconds < 100) // 0.1秒内不重复刷新
            return;

        // The timestamp is taken before the location checks, so a call made without a location
        // still uses up the 100 ms window.
        _lastUpdate = DateTime.Now;

        // 没有当前位置，不处理旋转
        if (currentLocation is null)
            return;

        // 接收到了目标设备的位置数据，旋转指针指向目标
        if (targetLocation is not null)
        {
            double angle = CalculateBearing(currentLocation, targetLocation);
            // The needle angle is the bearing relative to where the device faces: bearing 90 with
            // heading 30 gives 60, and the +360 with modulo keeps it within 0–360.
            double toBeUsedAngle = currentHeading == null
                ? (-angle + 360.0) % 360.0
                : (angle - currentHeading.Value + 360.0) % 360.0;
            RotateNeedleTo(toBeUsedAngle); // 旋转内圈指针 
        }
    }

    /// <summary>
    /// 设定目标经纬度的弧度，和北极点的弧度关系，以确定指南针指针指向角度
    /// </summary>
    /// <param name="currentLocation"></param>
    /// <param name="targetLocation"></param>
    /// <returns></returns>
    private static double CalculateBearing(Coordinate currentLocation, Coordinate targetLocation)
    {
        const double deg2rad = Math.PI / 180.0;
        const double rad2deg = 180.0 / Math.PI; 
        double a = currentLocation.Latitude * deg2rad; 
        double d = targetLocation.Latitude * deg2rad; 
        double h = (targetLocation.Longitude - currentLocation.Longitude) * deg2rad;
        
        double y = Math.Sin(h) * Math.Cos(d);
        double x = Math.Cos(a) * Math.Sin(d) - Math.Sin(a) * Math.Cos(d) * Math.Cos(h);

        // Atan2 returns -180..180; adding 360 and taking the modulo maps it to 0..360, so due east
        // along the equator gives 90.
        return ((Math.Atan2(y, x) * rad2deg) + 360) % 360;
    }

    private void RotateNeedleTo(double targetAngle)
    {
        // 先判断旋转角度是否更改
        if (Math.Abs(lastAngle - targetAngle) < 0.1) // 没有明显更改
            return;

        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
        {
            // 实际对指针组件的数值应用
            var normalizedTarget = NormalizeAngle(lastAngle, targetAngle);
            NeedleAngleAnimation.From = lastAngle;
            NeedleAngleAnimation.To = normalizedTarget;
            NeedleRotateStoryboard.Begin();
            lastAngle = normalizedTarget;
        });
    }

    private double NormalizeAngle(double current, double target)
    {
        // 用于修复旋转线的动画，使其能正确实现顺时针或是逆时针旋转
        var diff = ((target - current) % 360 + 360) % 360;
        // From 350 to 10 the raw difference of -340 becomes 20, so 370 is returned and the needle
        // turns 20° clockwise instead of 340° back.
        if (diff > 180) diff -= 360;
        return current + diff;
    }

    /// <summary>
    /// 绘制圈圈
    /// </summary>
    /// <param name="max"></param>
    /// <param name="min"></param>
    private void DrawRings(double data, double max, double min, bool isRssi = false)
    {
        // Every call rebuilds all eight ellipses from scratch.
        RingCanvas.Children.Clear();

        // Eight rings, each 12.5 units wide, with radii from 100 down to 12.5 and opacity rising
        // from 0.1 at the outer ring to 1.0 at the innermost.
        var animationItems = (from i in Enumerable.Range(0, 8)
            let outerRadius = 100.0 // 外圈半径
            let innerRadius = 0.0 // 内圈不用管
            let ringCount = 8 // 总共8
            let ringWidth = (outerRadius - innerRadius) / ringCount // 为每一圈计算宽度
            let currentRadius = outerRadius - i * ringWidth // 对于每一圈，计算半径
            select new
            {
                Radius = currentRadius,
                StrokeWidth = ringWidth,
                Opacity = 0.1 + ((double)i / (ringCount - 1)) * 0.9
            }).ToArray();

        // 计算出需要绘制的圆环数量
        var count = (int)Math.Round(CalculateNormalizedValue(data, max, min, isRssi) * animationItems.Length);
        count = Math.Clamp(count, 0, animationItems.Length);
        
        // 绘制已计算出的圆环
        var resource =
            (Microsoft.UI.Xaml.Media.SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["fmd_circle"];
        for (var i = 0; i < animationItems.Length; i++)
        {
            var current = animationItems[i];
            // Rings with an index below count are shown, starting from the outermost, so a count
            // of 3 shows radii 100, 87.5 and 75.
            Ellipse ellipse = new Ellipse {
                Width = current.Radius * 2f,
                Height = current.Radius * 2f,
                Stroke = resource,
                StrokeThickness = current.StrokeWidth,
                Opacity = current.Opacity,
                Visibility = i < count ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed
            };

            // 转换开始坐标（左上角位置）
            Canvas.SetLeft(ellipse, 100 - current.Radius);
            // Together with SetLeft, this centres every ring on (100,100).
            Canvas.SetTop(ellipse, 100 - current.Radius);
            RingCanvas.Children.Add(ellipse);
        }
    }

    private void Compass_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Stopping the storyboard and detaching the sensor handler keeps readings from reaching an
        // unloaded control.
        NeedleRotateStoryboard.Stop();
        if (_compass is not null)
        {
            _compass.ReadingChanged -= _compass_ReadingChanged;
        }
    }

    private static double CalculateNormalizedValue(double data, double max, double min, bool isRssi)
    {
        data = Math.Clamp(data, min, max);
        if (isRssi)
        {
            // RSSI maps linearly: with -60 and -110, a value of -85 gives 0.5, which becomes 4
            // rings.
            var result = (max - data) / (max - min);
            return 1 - result;
        }

        // 下面这段是用于距离数据的计算
        var maxLog = Math.Log(min + 1);
        var minLog = Math.Log(max + 1);
        var dataLog = Math.Log(data + 1);
        // Distance uses log(x+1), so a value of 0 still works; for 10, (ln1001 − ln11)/ln1001 ≈
        // 0.65, giving 5 rings.
        return (minLog - dataLog) / (minLog - maxLog);
    }
}
