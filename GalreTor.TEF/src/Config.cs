/*
 * Defines the terminal configuration, its storage, and the data classes that carry payment
 * requests and results. HelpConfig keeps the configuration in config.xml under the current working
 * directory. On first use, when that file is missing, it asks on the console for the integrator,
 * COM port, CNPJ, PDV and administrator password, writes the file, then reads it back like any
 * later run. After every load the authentication key is replaced from the application settings.
 * The last Resposta is kept as JSON in a file named "ultima". The Parse methods and implicit
 * operators copy the integrator library's interfaces and models into these local classes.
 */
using Norlavik.Gp.Api.Com.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GalreTor.TEF {
    /// <summary>
    /// XmlSerializer writes and reads this class to config.xml, which needs the public
    /// parameterless constructor and public get/set properties.
    /// </summary>
    public class TefConfiguracao
    {
        public string CNPJ { get; set; }
        /// <summary>
        /// In JSON the integrator is written as its enum name through StringEnumConverter.
        /// EnumDataType lets DataAnnotations validation reject values outside the enum.
        /// </summary>
        [EnumDataType(typeof(TefIntegrador))]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TefIntegrador Integrador  { get; set; }
        public string ChaveAutenticacao  { get; set; }
        public string SenhaAdministrador { get; set; }
        public string TagOneUrl { get; set; }
        public string PDV { get; set; }
        /// <summary>
        /// First-run setup stores 0 here, and no prompt ever changes it.
        /// </summary>
        public int? CodigoEstacao { get; set; }
        /// <summary>
        /// Only the PagSeguro branch of the first-run prompts sets this, so for other integrators
        /// it stays 0.
        /// </summary>
        public int PortaCom { get; set; }
        public TefConfiguracao() { }
    }

    public static class HelpConfig
    {
        /// <summary>
        /// Replaces any existing config.xml.
        /// </summary>
        public static void SaveConfig(TefConfiguracao config) {
            HelpConfig.Serialize(config);            
        }

        /// <summary>
        /// Can block on console input when config.xml does not exist yet.
        /// </summary>
        public static TefConfiguracao GetConfig()
        {
            return HelpConfig.Deserialize();
        }

        /// <summary>
        /// `File.CreateText` truncates or creates "ultima" in the working directory, so only the
        /// most recent Resposta is kept.
        /// </summary>
        public static void JsonSerialize(Resposta aprovada)
        {
            string file = Environment.CurrentDirectory + @"\ultima";
            JsonSerializer serializer = new JsonSerializer();
            StreamWriter sw = File.CreateText(file);
            serializer.Serialize( sw, aprovada);
            sw.Flush();
            sw.Close();
        }
        /// <summary>
        /// A missing "ultima" file yields null. Any other failure, including a missing directory or
        /// invalid JSON, is rethrown.
        /// </summary>
        public static Resposta JsonDeserialize()
        {
            try
            {
                string file = Environment.CurrentDirectory + @"\ultima";
                using (StreamReader reader = File.OpenText(file))
                {
                    return JsonConvert.DeserializeObject<Resposta>(reader.ReadToEnd());
                }
            }
            catch(FileNotFoundException e) {
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }           
        }

        public static void Serialize(TefConfiguracao configData)
        {
            // The path is built with a backslash, so it follows Windows path rules.
            string file = Environment.CurrentDirectory + @"\config.xml";
            XmlSerializer serializer = new XmlSerializer(typeof(TefConfiguracao));
            using (StreamWriter sw = File.CreateText(file))
            {
                serializer.Serialize(sw, configData);
            }
        }
                
        public static TefConfiguracao Deserialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TefConfiguracao));
            if (!File.Exists(Environment.CurrentDirectory + @"\config.xml"))
            {
                // Single-space placeholders for the text fields. The prompts below overwrite CNPJ,
                // PDV and the password, and ChaveAutenticacao is replaced from app settings.
                TefConfiguracao config = new TefConfiguracao { ChaveAutenticacao = " ", CNPJ = " ", CodigoEstacao = 0, PDV = " ", SenhaAdministrador = " "};
                Console.Write("[0] - NORLAVIK ou [1] - PAG SEGURO");
                // Enum.Parse accepts a member name or a number. A number with no matching member
                // still parses to that raw value, while other text throws and no file is written.
                var integrador = (TefIntegrador)Enum.Parse( typeof(TefIntegrador), Console.ReadLine());
                if (integrador == TefIntegrador.PagSeguro) {
                    Console.Write("INFORME NO NUMERO DA PORTA COM :");
                    // Non-numeric input throws FormatException before anything is saved.
                    config.PortaCom = int.Parse(Console.ReadLine());
                }
                config.Integrador = integrador;
                Console.Write("INFORME O CNPJ SOMENTE OS NUMEROS: ");
                config.CNPJ = Console.ReadLine();
                Console.Write("INFORME O NUMERO DO PDV: ");
                config.PDV = Console.ReadLine();
                Console.Write("INFORME A SENHA DO ADMINSITRADOR: ");
                config.SenhaAdministrador = Console.ReadLine();
                // Null if the app settings have no "ChaveAutenticacao" key.
                config.ChaveAutenticacao = ConfigurationManager.AppSettings["ChaveAutenticacao"];
                HelpConfig.Serialize(config);
            }
            // Both paths reach this read, since the first-run branch has just written the file.
            using (StreamReader reader = File.OpenText(Environment.CurrentDirectory + @"\config.xml"))
            {
                TefConfiguracao configuration = (TefConfiguracao)serializer.Deserialize(reader);
                // The stored key is overridden on every load, so editing it in config.xml has no
                // effect.
                configuration.ChaveAutenticacao = ConfigurationManager.AppSettings["ChaveAutenticacao"];
                return configuration;
            }
        }

        /// <summary>
        /// Extension returning an enum value's DescriptionAttribute text. It walks every defined
        /// value, matches on the Int32 value, then reads the attribute from the member with that
        /// name. The `foreach (int val ...)` unboxing needs an int-based enum, and others throw
        /// InvalidCastException. Non-enums, undefined or combined values, and members without a
        /// Description give null.
        /// </summary>
        public static string GetDescription<T>(this T e) where T : IConvertible
        {
            if (e is Enum)
            {
                Type type = e.GetType();
                Array values = System.Enum.GetValues(type);

                foreach (int val in values)
                {
                    if (val == e.ToInt32(CultureInfo.InvariantCulture))
                    {
                        var memInfo = type.GetMember(type.GetEnumName(val));
                        var descriptionAttribute = memInfo[0]
                            .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)
                            .FirstOrDefault() as System.ComponentModel.DescriptionAttribute;

                        if (descriptionAttribute != null)
                        {
                            return descriptionAttribute.Description;
                        }
                    }
                }
            }

            return null;
        }
    }


    /// <summary>
    /// Key joins code and message with no separator, e.g. Codigo 5 and Mensagem "OK" give "5OK".
    /// Newtonsoft writes Key but cannot read it back because it has no setter, and by default it
    /// skips Iniciado's internal setter, so Iniciado is false after JsonDeserialize.
    /// </summary>
    public class Resposta {
        public string Key { get { return string.Format("{0}{1}", Codigo, Mensagem); } }
        public int    Codigo { get; set; }
        public string Mensagem { get; set; }
        public bool   Processando { get; set; }
        public bool   Autenticado { get; set; }
        public bool   RespostaRequerida{ get; set; }
        public CustomResult Result { get; set; }
        public RespostaOperacaoAprovada Aprovada { get; set; }
        public RespostaTransacaoPendente Pendente { get; set; }
        public bool Iniciado { get; internal set; }
        public override string ToString()
        {
            // E.g. Codigo 5 and "OK" give "Código: 5", a line break, then "OK".
            return string.Format("Código: {0}{2}{1}", Codigo, Mensagem, Environment.NewLine);
        }
    }

    public class TransacaoPendente
    {
        public string NumeroControle { get; set; }
        public string NomeAdquirente { get; set; }
        public string NomeBandeiraCartao { get; set; }
        public DateTime DataHoraAutorizacao { get; set; }
        public double Valor { get; set; }
        /// <summary>
        /// Copies the five fields one-to-one; a null detalhe throws NullReferenceException.
        /// </summary>
        public static TransacaoPendente Parse(ITransacaoPendente detalhe)
        {
            return new TransacaoPendente()
            {
                NumeroControle = detalhe.NumeroControle,
                NomeAdquirente = detalhe.NomeAdquirente,
                NomeBandeiraCartao = detalhe.NomeBandeiraCartao,
                DataHoraAutorizacao = detalhe.DataHoraAutorizacao,
                Valor = detalhe.Valor
            };
        }
    }

    public class RespostaTransacaoPendente
    {
        public TransacaoPendente[] ListaTransacoesPendentes { get; set; }
        public string Mensagem { get; set; }

        /// <summary>
        /// Converts each library transaction with TransacaoPendente.Parse. An empty list gives an
        /// empty array, while a null list or null detalhe throws.
        /// </summary>
        public static RespostaTransacaoPendente Parse(IRespostaTransacaoPendente detalhe)
        {
            RespostaTransacaoPendente ret = new RespostaTransacaoPendente() { Mensagem = detalhe.Mensagem };
            List<TransacaoPendente> list = new List<TransacaoPendente>();
            foreach (var item in detalhe.ListaTransacoesPendentes) {
                list.Add(TransacaoPendente.Parse(item));
            }
            ret.ListaTransacoesPendentes = list.ToArray();

            return ret;
        }
    }

    public class RespostaOperacaoAprovada
    {
        public string CodigoAutorizacaoAdquirente { get; set; }
        public string CupomCliente  { get; set; }
        public string CupomLojista { get; set; }
        public string CupomReduzido { get; set; }
        public DateTime DataHoraAutorizacao { get; set; }
        public string NomeAdquirente { get; set; }
        public string NomeBandeiraCartao { get; set; }
        public string NsuAdquirente { get; set; }
        public ulong NsuTef { get; set; }
        public string NumeroControle { get; set; }
        public Int32 CodigoBandeiraCartao { get; set; }
        public string NumeroCartaoCliente { get; set; }
        public string NumeroAfiliacao { get; set; }
        public bool? Confirmada { get; set; }
        public Pagamento Pagamento { get; set; }

        /// <summary>
        /// A null input returns null. DataHoraAutorizacao, Confirmada and Pagamento are not copied
        /// and stay DateTime.MinValue, null and null.
        /// </summary>
        public static RespostaOperacaoAprovada Parse(IRespostaOperacaoAprovada detalhe)
        {
            if (detalhe == null) { return null; }
            return new RespostaOperacaoAprovada() {
                CodigoAutorizacaoAdquirente = detalhe.CodigoAutorizacaoAdquirente,
                CodigoBandeiraCartao = detalhe.CodigoBandeiraCartao,
                CupomCliente = detalhe.CupomCliente,
                CupomLojista = detalhe.CupomLojista,
                CupomReduzido = detalhe.CupomReduzido,
                NsuAdquirente = detalhe.NsuAdquirente,
                NsuTef = detalhe.NsuTef,
                NumeroAfiliacao = detalhe.NumeroAfiliacao,
                 NumeroCartaoCliente = detalhe.NumeroCartaoCliente,
                NumeroControle = detalhe.NumeroControle,
                NomeAdquirente = detalhe.NomeAdquirente,
                NomeBandeiraCartao = detalhe.NomeBandeiraCartao
            };
        }
    }

    public class Pagamento {
        public string CodigoPessoa { get; set; }
        public Double Valor { get; set; }
        public bool RecebimentoParcela { get; set; }
        public DetalhesCredito Credito { get; set; }
    }

    /// <summary>
    /// Local twin of the library's DetalhesCredito with implicit conversions both ways. `global::`
    /// tells the two apart because both share the simple name.
    /// </summary>
    public class DetalhesCredito
    {
        private int tipoParcelamento;
        public bool TransacaoParcelada { get; set; }
        public int TipoParcelamento { get => 2; set => this.tipoParcelamento = value; }
        public int QuantidadeParcelas { get; set; }
        /// <summary>
        /// Each field is read from `detalhe`, so converting a null library object throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator DetalhesCredito(global::Norlavik.Gp.Api.Com.Model.DetalhesCredito detalhe) {
            return new DetalhesCredito()
            {
                QuantidadeParcelas = detalhe.QuantidadeParcelas,
                TipoParcelamento = detalhe.TipoParcelamento,
                TransacaoParcelada = detalhe.TransacaoParcelada
            };
        }

        public static implicit operator global::Norlavik.Gp.Api.Com.Model.DetalhesCredito(DetalhesCredito detalhe)
        {
            return new global::Norlavik.Gp.Api.Com.Model.DetalhesCredito()
            {
                QuantidadeParcelas = detalhe.QuantidadeParcelas,
                TipoParcelamento = detalhe.TipoParcelamento,
                TransacaoParcelada = detalhe.TransacaoParcelada
            };
        }
    }
    /// <summary>
    /// Request body for LancarTef, whose property names become the JSON keys. DataHora is plain
    /// text, so any date format is left to the caller.
    /// </summary>
    public class PagamentoTef
    {
        public string CodigoLancamento { get; set; }
        public int    CodigoEstacao { get; set; }
        public string CodigoPessoa { get; set; }
        public double Valor { get; set; }
        public string Bandeira { get; set; }
        public bool TransacaoParcelada { get; set; }
        public int QuantidadeParcelas { get; set; }
        public string Controle { get; set; }
        public string NSU { get; set; }
        public bool RecebimentoParcela { get; set; }
        public string DataHora { get; set; }
        public string IdTerminal { get; set; }
        public string NumeroCartao { get; set; }
        public string Autorizacao { get; set; }
    }

    /// <summary>
    /// Deserialized from the service's JSON, so property names must match its keys. The amount is
    /// decimal here but double in PagamentoTef.
    /// </summary>
    public class Lancamento
    {
        public string CodigoLancamento { get; set; }
        public int    CodigoFormaPagamento { get; set; }
        public string CodigoPessoa { get; set; }
        public decimal ValorLancamento { get; set; }
        public string CodigoCaixaResumo { get; set; }
        public string CartaoAutorizacao { get; set; }
        public string TefControle { get; set; }
        public int CodigoSituacaoTef { get; set; }
    }

    /// <summary>
    /// Serves both as the client's result wrapper and as the expected shape of the service's error
    /// body, and Sucesso defaults to false.
    /// </summary>
    public class CustomResult
    {
        public bool   Sucesso   { get; set; }
        public string Tipo      { get; set; }
        public string Icon      { get; set; }
        public string ID        { get; set; }
        public string Title     { get; set; }
        public string Message   { get; set; }
        public Lancamento Lancamento { get; set; }
    }

    [Serializable]
    public class ExceptionRetornoOperacao : System.Exception, ISerializable
    {
        public ExceptionRetornoOperacao(int codigoRetorno, string descricaoRetorno) : base(descricaoRetorno)
        {
            // The operation's return code travels in HResult, e.g. code 10 gives `ex.HResult ==
            // 10`, and the description becomes Message.
            this.HResult = codigoRetorno;
        }
    }
}
