/*
 * Holds one lazily created TefService shared by the hub and controllers, and sends its progress
 * reports to the console and to every SignalR client. It also persists TefConfiguracao as
 * config.xml in the current directory. SaveConfig writes the file and pushes the new settings into
 * the live service if one exists; GetConfig rereads the file.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using Microsoft.AspNetCore.SignalR;
using GalreTor.TEF.WebApi;
using Newtonsoft.Json;

namespace GalreTor.TEF
{
    public static class TefFactory
    {
        /// <summary>
        /// Assigned in Startup.Configure; NotificaStatusProcessando dereferences it, so a report
        /// arriving before then throws.
        /// </summary>
        public static IHubContext<TefHub> context;
        private static TefService _service;
        public static TefService Service
        {
            get
            {
                if (_service == null)
                {
                    _service = new TefService();
                    // Progress<T> posts each report to the SynchronizationContext captured here,
                    // or to the thread pool when there is none, so callbacks run asynchronously.
                    _service.progress =
                  new Progress<Resposta>(NotificaStatusProcessando);
                }

                return _service;
            }
        }

        public static void NotificaStatusProcessando(Resposta status)
        {
            Console.WriteLine(JsonConvert.SerializeObject(status));
            // The send task is not awaited; every connected client receives the status.
            context.Clients.All.SendAsync("send", status);

        }

        public static void SaveConfig(TefConfiguracao config)
        {
            Serialize(config);
            if (_service != null)
                _service.Configuracao = config;
        }

        public static TefConfiguracao GetConfig()
        {
            return Deserialize();
        }

        public static void Serialize(TefConfiguracao configData)
        {

            XmlSerializer writer =
              new XmlSerializer(typeof(TefConfiguracao));

            using (var file = File.CreateText(Environment.CurrentDirectory + "\\config.xml"))
            {
                writer.Serialize(file, configData);
            }
        }

        public static TefConfiguracao Deserialize()
        {
            XmlSerializer reader =
                new XmlSerializer(typeof(TefConfiguracao));

            using (StreamReader file = File.OpenText(Environment.CurrentDirectory + "\\config.xml"))
            {
                var config = (TefConfiguracao)reader.Deserialize(file);
                // The key is always taken from app settings, replacing whatever the XML holds.
                config.ChaveAutenticacao = ConfigurationManager.AppSettings["ChaveAutenticacao"];
                return config;
            }
        }

    }
}
