/*
 * Headless Avalonia UI tests drive MainWindow by raising button click events. Each test then pumps
 * the UI dispatcher while polling captured console output until an expected message appears or 20
 * seconds pass. The connect test starts a DeviceStandIn on loopback and points the scan at its
 * port through environment variables, while the move test types non-numeric text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using itemControllerTest;
using Stubs;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(itemControllerTest.Tests.TestApp))]

namespace itemControllerTest.Tests;

public class TestApp
{
    /// <summary>
    /// The assembly attribute names this builder, so every AvaloniaFact runs the app's App class on
    /// the headless platform.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

public class MainWindowTests
{
    [AvaloniaFact]
    public void Connect_FindsAndConnectsToTheStandIn()
    {
        using var device = new DeviceStandIn("127.0.0.1", 0);
        device.Start();
        // These variables are process-wide and are not reset, so they stay set for any test that
        // runs afterwards.
        Environment.SetEnvironmentVariable("ILMU_SCAN_RANGE", "127.0.0.0");
        Environment.SetEnvironmentVariable("ILMU_SCAN_PORT", device.Port.ToString());
        var console = new StringWriter();
        // The synchronized writer serializes writes from other threads with the ToString reads in
        // the polling loop.
        Console.SetOut(TextWriter.Synchronized(console));

        var window = new MainWindow();
        window.Show();
        var button = window.FindControl<Button>("ButtonConnect");
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        var deadline = DateTime.UtcNow.AddSeconds(20);
        // RunJobs lets queued UI work run between sleeps. On timeout the loop just exits, and the
        // assertions below report the missing text.
        while (!console.ToString().Contains("ILMU Connected") && DateTime.UtcNow < deadline)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(50);
        }
        // One last pump applies any queued update before the button colour is read.
        Dispatcher.UIThread.RunJobs();
        window.OnWindowClose();
        window.Close();

        Assert.Contains("Found 1 controller(s) on IP range 127.0.0.0", console.ToString());
        Assert.Contains("ILMU Connected", console.ToString());
        Assert.Equal(Color.FromRgb(0, 255, 0), ((SolidColorBrush)button.Background).Color);
    }

    [AvaloniaFact]
    public void Move_RefusesAPositionThatIsNotANumber()
    {
        var console = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(console));

        var window = new MainWindow();
        window.Show();
        window.FindControl<TextBox>("TextboxPosition").Text = "abc";
        window.FindControl<Button>("ButtonMove").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        var deadline = DateTime.UtcNow.AddSeconds(20);
        // Stopping on either message ends the wait early even if the move is wrongly accepted, and
        // the DoesNotContain assertion then fails.
        while (!console.ToString().Contains("Invalid position") && !console.ToString().Contains("Movement Result") && DateTime.UtcNow < deadline)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(50);
        }
        window.OnWindowClose();
        window.Close();

        Assert.Contains("Invalid position", console.ToString());
        Assert.DoesNotContain("Movement Result", console.ToString());
    }
}
