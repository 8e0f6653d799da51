/*
 * Starts the TEF web API as a console process. It first launches a mandatory, immediate
 * AutoUpdater check. It then starts a separate thread that owns a Windows Forms tray icon, and
 * finally builds and runs the ASP.NET Core web host on the main thread. The tray menu items show
 * or hide the console window through Win32 ShowWindow. Double-clicking the icon opens the server
 * URL, which is read back from the static hostBuilder. RequireAdministrator checks for elevation,
 * meaning the Windows Administrators role or uid 0 elsewhere.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using ConfigurationBuilder = Microsoft.Extensions.Configuration.ConfigurationBuilder;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace GalreTor.TEF.WebApi
{
    public class Program
    {
        /// <summary>
        /// These are Win32 nCmdShow values for ShowWindow: 0 hides the window and 5 activates it
        /// and shows it at its current size and position.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;
        const int SW_SHOWMINIMIZED = 2;
        /// <summary>
        /// GetConsoleWindow returns the handle of the console attached to this process, or
        /// IntPtr.Zero when there is none.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow")]
        private static extern IntPtr GetConsoleWindow();
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// The libc getuid call gives the real user id of the process on Unix-like systems, where 0
        /// means root.
        /// </summary>
        [DllImport("libc")]
        public static extern uint getuid();
        /// <summary>
        /// These are assigned only on the tray thread, inside CreateTray.
        /// </summary>
        public static ContextMenu menu;
        public static MenuItem mnuShowConsole;
        public static MenuItem mnuHideConsole;
        public static NotifyIcon notificationIcon;

        /// <summary>
        /// Returns an unstarted thread. The thread builds the tray menu and icon, then blocks in
        /// Application.Run, so the icon's click events are dispatched on that thread's message loop
        /// while the main thread runs the web host.
        /// </summary>
        private static Thread CreateTray()
        {
            return new Thread(() =>
            {
                menu = new ContextMenu();
                mnuShowConsole = new MenuItem("Mostrar Console");
                mnuShowConsole.Click += MnuShowConsole_Click;
                // Explicit indexes keep "Mostrar Console" first and "Esconder Console" second in
                // the menu.
                menu.MenuItems.Add(0, mnuShowConsole);
                mnuHideConsole = new MenuItem("Esconder Console");
                mnuHideConsole.Click += MnuHideConsole_Click;
                menu.MenuItems.Add(1, mnuHideConsole);

                notificationIcon = new NotifyIcon
                {
                    Icon = new Icon("./favicon.ico"),
                    Text = "TEF Tag One",
                    ContextMenu = menu
                };

                notificationIcon.MouseDoubleClick += NotificationIcon_MouseDoubleClick;
                notificationIcon.Visible = true;
                // Runs a message loop with no main form. It returns only when that loop is exited,
                // which keeps this thread and the tray icon alive.
                Application.Run();
            });


        }
        /// <summary>
        /// Has the same effect as the "Esconder Console" menu item: it hides the console window at
        /// once.
        /// </summary>
        public static void Hide()
        {
            var handle = GetConsoleWindow();
            ShowWindow(handle, SW_HIDE);
        }
        static void MnuHideConsole_Click(object sender, EventArgs e)
        {
            var handle = GetConsoleWindow();
            ShowWindow(handle, SW_HIDE);
        }

        static void MnuShowConsole_Click(object sender, EventArgs e)
        {
            var handle = GetConsoleWindow();
            ShowWindow(handle, SW_SHOW);
        }

        public static IConfigurationRoot config;
        /// <summary>
        /// This field is static so that the tray thread's double-click handler can read the
        /// configured server URLs from it.
        /// </summary>
        public static IWebHostBuilder hostBuilder;

        public static void Main(string[] args)
        {

            AutoUpdater.Mandatory = true;
            AutoUpdater.UpdateMode = Mode.Immediate;
            // The update URL comes from the classic app.config appSettings through
            // System.Configuration, not from hosting.json.
            AutoUpdater.Start(ConfigurationManager.AppSettings["UpdateUrl"]);     

            Thread thread = CreateTray();
            thread.Start();

            // hosting.json is optional, so a missing file leaves CreateDefaultBuilder's own
            // sources in effect. Its base path is the working directory, the same folder used as
            // content root below.
            config = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("hosting.json", optional: true)
            .Build();

            hostBuilder = WebHost.CreateDefaultBuilder(args)
            .UseConfiguration(config)
            .UseContentRoot(Directory.GetCurrentDirectory())
            .UseStartup<Startup>();

            IWebHost host = hostBuilder.Build();
            // Any exception from the running host keeps the console open with a prompt until a key
            // is pressed. The process then exits with code -1, and Environment.Exit also ends the
            // tray thread.
            try
            {
                host.Run();
            }
            catch
            {
                Console.WriteLine("PRECIONE QUALQUER TECLA PARA FINALIZAR");
                Console.ReadKey();
                Environment.Exit(-1);
            }
         
        }

        private static void NotificationIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
             // GetSetting returns the urls value that reached the builder through UseConfiguration
             // or the default sources. The shell then opens that value with its default handler.
             Process.Start(hostBuilder.GetSetting(WebHostDefaults.ServerUrlsKey));
        }

        /// <summary>
        /// Throws ApplicationException unless the process is elevated. The outer catch also wraps
        /// its own "not administrator" InvalidOperationException, so callers always see an
        /// ApplicationException and must read InnerException to tell "not elevated" from "could not
        /// check".
        /// </summary>
        public static void RequireAdministrator()
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                    {
                        WindowsPrincipal principal = new WindowsPrincipal(identity);

                        if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                        {
                            throw new InvalidOperationException("APLICAÇÃO DEVE SER EXECUTADA COMO ADMINISTRADOR");
                        }
                    }
                }
                else
                {
                    //everything else, test effective rights 
                    if (getuid() != 0)
                    {
                        throw new InvalidOperationException("APLICAÇÃO DEVE SER EXECUTADA COMO ADMINISTRADOR");
                    }
                }

            }
            catch (Exception ex)
            {
                throw new ApplicationException("NÃO FOI POSSIVEL IDENTIFICAR O NIVEL DE PERMISSÃO DA APLICAÇÃO", ex);
            }
        }

    }
}
