using System;
using Avalonia;
using Avalonia.Controls;

namespace itemControllerTest
{
	class Program
	{
		static MainWindow mainWnd = null;


		public static void Main(string[] args)
		{
			AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
			Console.CancelKeyPress += Console_CancelKeyPress;

			BuildAvaloniaApp().Start(AppMain, args);
		}


		private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
		{
			// mainWnd is null until AppMain runs, so an early Ctrl+C has nothing to close.
			mainWnd?.OnWindowClose();
			// Cancelling keeps the process alive after Ctrl+C so the disconnect started above can
			// run.
			e.Cancel = true;
		}


		private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			mainWnd?.OnWindowClose();
		}


		// Avalonia configuration, don't remove; also used by visual designer.
		public static AppBuilder BuildAvaloniaApp()
			=> AppBuilder.Configure<App>()
				.UsePlatformDetect()
				.LogToTrace();

		/// <summary>
		/// Runs the window's message loop until it closes, then disconnects: ProcessExit comes only
		/// after the core's poll thread has ended, and that thread ends only on a disconnect.
		/// </summary>
		private static void AppMain(Application app, string[] args)
		{
			mainWnd = new MainWindow();
			app.Run(mainWnd);
			mainWnd.OnWindowClose();
		}
	}
}
