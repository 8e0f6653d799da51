// Stand-in for the AutoUpdater.NET package (namespace AutoUpdaterDotNET), which no registry here
// serves: the members that GalreTor.TEF.WebApi calls. Start reads the update file (an <item> with
// <version> and <url>) at a URL or at a path relative to the working folder, compares its version
// with the running program's and, when it is newer and the update is mandatory or immediate,
// downloads the update, starts it and ends the program.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public enum Mode
    {
        Normal,
        Immediate
    }

    public static class AutoUpdater
    {
        public static bool Mandatory { get; set; }
        public static Mode UpdateMode { get; set; }

        public static void Start(string appCast)
        {
            try
            {
                var endereco = new Uri(new Uri(Environment.CurrentDirectory + Path.DirectorySeparatorChar), appCast);
                var documento = new XmlDocument();
                using (var cliente = new WebClient())
                {
                    documento.LoadXml(cliente.DownloadString(endereco));
                    var versao = new Version(documento.SelectSingleNode("/item/version").InnerText);
                    var atual = Assembly.GetEntryAssembly().GetName().Version;
                    if (versao <= atual)
                    {
                        Console.WriteLine("VERSÃO {0} ATUALIZADA", atual);
                        return;
                    }

                    Console.WriteLine("NOVA VERSÃO {0} DISPONÍVEL", versao);
                    if (Mandatory || UpdateMode == Mode.Immediate)
                    {
                        var pacote = new Uri(endereco, documento.SelectSingleNode("/item/url").InnerText);
                        var arquivo = Path.Combine(Path.GetTempPath(), Path.GetFileName(pacote.LocalPath));
                        cliente.DownloadFile(pacote, arquivo);
                        Process.Start(arquivo);
                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("NÃO FOI POSSÍVEL VERIFICAR ATUALIZAÇÕES: " + ex.Message);
            }
        }
    }
}
