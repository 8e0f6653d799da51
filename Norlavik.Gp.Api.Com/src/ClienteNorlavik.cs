using Norlavik.Gp.Api.Com.Model;
using Norlavik.Gp.Api.Com.NamedPipe;
using NamedPipeWrapper;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
namespace Norlavik.Gp.Api.Com
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("558C9FB7-207A-4F17-87BA-CAC733D25BC3")]
    public class ClienteNorlavik : IClienteNorlavik
    {
        private const int MULTITEF_MIN_CARDS = 2;
        private const int MULTITEF_MAX_CARDS = 9;
        private const string PIPE_SERVER_NAME = "NORLAVIK";

        private readonly ServerConnectionHandler serverConnectionHandler;
        private readonly RequestSerializer requestSerializer = new RequestSerializer();

        private bool startedPaymentOrAdministrativeTask;
        private int remainingPayments;

        private ServerMessageHandler messageHandler;
        private ServerAuthenticator serverAuthenticator;
        private IResponseSerializer responseSerializer;
        private INamedPipeClient pipeClient;
        private ISystemProcess process;

        public ClienteNorlavik() : this(new NamedPipeClientWrapper(PIPE_SERVER_NAME), new ProcessWrapper(), new ResponseSerializer())
        { }

        internal ClienteNorlavik(INamedPipeClient pipeClient, ISystemProcess process, IResponseSerializer responseSerializer)
        {
            if (pipeClient == null) throw new ArgumentNullException(nameof(pipeClient));
            if (process == null) throw new ArgumentNullException(nameof(process));
            if (responseSerializer == null) throw new ArgumentNullException(nameof(responseSerializer));

            this.pipeClient = pipeClient;
            this.process = process;
            this.responseSerializer = responseSerializer;

            this.serverConnectionHandler = new ServerConnectionHandler();
            this.ConfigurePipeClient();
        }

        private void OnConnectionError(Exception exception)
        {
            this.pipeClient = new NamedPipeClientWrapper(PIPE_SERVER_NAME);
            this.ConfigurePipeClient();
        }

        private void ConfigurePipeClient()
        {
            this.pipeClient.Error += this.OnConnectionError;

            this.messageHandler = new ServerMessageHandler(this.pipeClient, responseSerializer);
            this.serverConnectionHandler.StartHandling(this.pipeClient);
            this.serverAuthenticator = new ServerAuthenticator(this.pipeClient, this.serverConnectionHandler, this.messageHandler, this.requestSerializer);
            this.pipeClient.Start();
        }

        public int CancelarPagamento(string senhaAdministrativa, string numeroControle)
        {
            if (string.IsNullOrEmpty(senhaAdministrativa))
            {
                throw new ArgumentNullException(nameof(senhaAdministrativa), "Senha administrativa inválida");
            }

            if (string.IsNullOrEmpty(numeroControle))
            {
                throw new ArgumentNullException(nameof(numeroControle), "Número controle inválido");
            }

            var canExecuteAdministrativeTask = this.CanExecuteAdministrativeTask();
            if (canExecuteAdministrativeTask != ResponseCode.Success)
            {
                return (int)canExecuteAdministrativeTask;
            }

            var message = this.requestSerializer.CreatePaymentReversalMessage(senhaAdministrativa, numeroControle);
            this.messageHandler.Write(message);
            this.startedPaymentOrAdministrativeTask = true;
            return (int)ResponseCode.Success;
        }

        public int PagamentoDebito(double valor)
        {
            if (valor <= 0)
            {
                throw new ArgumentNullException(nameof(valor), "Valor inválido");
            }

            var canStartOperation = this.CanStartOperation();
            if (canStartOperation != ResponseCode.Success)
            {
                return (int)canStartOperation;
            }

            var message = this.requestSerializer.CreateDebitPaymentMessage(valor);
            this.messageHandler.Write(message);
            this.startedPaymentOrAdministrativeTask = true;
            return (int)ResponseCode.Success;
        }

        public int PagamentoCrediario(double valor, IDetalhesCrediario detalhes)
        {
            if (valor <= 0)
            {
                throw new ArgumentNullException(nameof(valor), "Valor inválido");
            }

            if (detalhes == null)
            {
                throw new ArgumentNullException(nameof(detalhes), "Detalhes inválidos");
            }

            var canStartOperation = this.CanStartOperation();
            if (canStartOperation != ResponseCode.Success)
            {
                return (int)canStartOperation;
            }

            var message = this.requestSerializer.CreateSplittedDebitPaymentMessage(valor, detalhes);
            this.messageHandler.Write(message);
            this.startedPaymentOrAdministrativeTask = true;
            return (int)ResponseCode.Success;
        }

        public int PagamentoCredito(double valor, IDetalhesCredito detalhes)
        {
            if (valor <= 0)
            {
                throw new ArgumentNullException(nameof(valor), "Valor inválido");
            }

            if (detalhes == null)
            {
                throw new ArgumentNullException(nameof(detalhes), "Detalhes inválidos");
            }

            var canStartOperation = this.CanStartOperation();
            if (canStartOperation != ResponseCode.Success)
            {
                return (int)canStartOperation;
            }

            var message = this.requestSerializer.CreateCreditPaymentMessage(valor, detalhes);
            this.messageHandler.Write(message);
            this.startedPaymentOrAdministrativeTask = true;
            return (int)ResponseCode.Success;
        }

        public int ReimprimirCupom(string numeroControle, int tipoVia)
        {
            if (string.IsNullOrWhiteSpace(numeroControle))
            {
                throw new ArgumentNullException(nameof(numeroControle), "Número de controle inválido");
            }

            if (!Enum.IsDefined(typeof(ReceiptType), tipoVia) || tipoVia == 0)
            {
                throw new ArgumentNullException(nameof(tipoVia), "Tipo Via inválido");
            }

            var canExecuteAdministrativeTask = this.CanExecuteAdministrativeTask();
            if (canExecuteAdministrativeTask != ResponseCode.Success)
            {
                return (int)canExecuteAdministrativeTask;
            }

            var message = this.requestSerializer.CreateReceiptReprintMessage(numeroControle, tipoVia);
            this.messageHandler.Write(message);
            this.startedPaymentOrAdministrativeTask = true;
            return (int)ResponseCode.Success;
        }

        public int ReimprimirUltimoCupom(int tipoVia)
        {
            if (!Enum.IsDefined(typeof(ReceiptType), tipoVia) || tipoVia == 0)
            {
                throw new ArgumentNullException(nameof(tipoVia), "Tipo Via inválido");
            }

            var canExecuteAdministrativeTask = this.CanExecuteAdministrativeTask();
            if (canExecuteAdministrativeTask != ResponseCode.Success)
            {
                return (int)canExecuteAdministrativeTask;
            }

            var message = this.requestSerializer.CreateLastReceiptReprintMessage(tipoVia);
            this.messageHandler.Write(message);
            this.startedPaymentOrAdministrativeTask = true;
            return (int)ResponseCode.Success;
        }

        private ResponseCode CanExecuteAdministrativeTask()
        {
            var canStartOperation = this.CanStartOperation();
            if (canStartOperation != ResponseCode.Success)
            {
                return canStartOperation;
            }

            if (this.remainingPayments != 0)
            {
                return ResponseCode.MultiTefSessionInProgress;
            }

            return ResponseCode.Success;
        }

        private ResponseCode CanStartOperation()
        {
            var serverRespondedSuccessfully = this.serverAuthenticator.CheckNamedPipeIsUpAndAuthenticatesIfNecessary();
            if (serverRespondedSuccessfully != ResponseCode.Success)
            {
                return serverRespondedSuccessfully;
            }

            if (this.NeedFinalizePreviousPayment(this.messageHandler.CurrentResponse))
            {
                return ResponseCode.PreviousPaymentNotFinalized;
            }

            return ResponseCode.Success;
        }

        private bool NeedFinalizePreviousPayment(IIteracaoTef responseMessage)
        {
            return this.ResponseApproved(responseMessage) && this.remainingPayments == 0;
        }

        public IIteracaoTef IterarOperacaoTef()
        {
            if (!this.startedPaymentOrAdministrativeTask)
            {
                throw new InvalidOperationException("Antes de iterar, é necessário iniciar um pagamento ou uma operação administrativa");
            }

            var serverRespondedSuccessfully = this.serverConnectionHandler.CaseIsDisconnectedTryConnectWithNamedPipeServer();
            if (serverRespondedSuccessfully != ResponseCode.Success)
            {
                return new RespostaOperacaoRecusada((int)serverRespondedSuccessfully, Messages.InitializingNorlavikGpPlus);
            }

            if (this.messageHandler.IsWaitingServerResponse)
            {
                return Mensagem.WaitingMessage;
            }

            IIteracaoTef currentResponse = this.messageHandler.CurrentResponse;
            if (currentResponse is IRespostaOperacaoRecusada) 
            {
                this.remainingPayments = 0;
            }

            if (!this.ResponseApproved(currentResponse))
            {
                return currentResponse.Clone();
            }

            if (this.CanSendFinalizationDismissMessage(currentResponse))
            {
                this.remainingPayments--;
                var message = this.requestSerializer.CreateFinishPendingPaymentsMessage(FinishTefSessionAction.WaitingMoreMultiTefPayments);
                this.messageHandler.Write(message);
            }
            
            this.messageHandler.CleanCurrentResponse();
            
            return currentResponse;
        }

        private bool CanSendFinalizationDismissMessage(IIteracaoTef responseMessage)
        {
            return this.remainingPayments >= MULTITEF_MIN_CARDS - 1 && this.ResponseApproved(responseMessage);
        }

        private bool ResponseApproved(IIteracaoTef responseMessage)
        {
            return responseMessage is IRespostaOperacaoAprovada;
        }

        public int IniciarMultiCartoes(int quantidadePagamentos)
        {
            if (quantidadePagamentos < MULTITEF_MIN_CARDS)
            {
                throw new ArgumentOutOfRangeException(nameof(quantidadePagamentos), $"A quantidade de cartões deve ser maior que '{MULTITEF_MIN_CARDS - 1}'");
            }

            if (quantidadePagamentos > MULTITEF_MAX_CARDS)
            {
                throw new ArgumentOutOfRangeException(nameof(quantidadePagamentos), $"A quantidade de cartões deve ser menor ou igual a '{MULTITEF_MAX_CARDS}'");
            }

            var canStartOperation = this.CanStartOperation();
            if (canStartOperation != ResponseCode.Success)
            {
                return (int)canStartOperation;
            }

            this.remainingPayments = quantidadePagamentos;
            return (int)ResponseCode.Success;
        }

        public int ConfirmarPagamentos()
        {
            var serverRespondedSuccessfully = this.serverConnectionHandler.CaseIsDisconnectedTryConnectWithNamedPipeServer();
            if (serverRespondedSuccessfully != ResponseCode.Success)
            {
                return (int)serverRespondedSuccessfully;
            }

            var message = this.requestSerializer.CreateFinishPendingPaymentsMessage(FinishTefSessionAction.ConfirmPayments);
            this.messageHandler.Write(message);

            this.remainingPayments = 0;
            this.startedPaymentOrAdministrativeTask = false;
            return (int)ResponseCode.Success;
        }

        public int DesfazerPagamentos()
        {
            var serverRespondedSuccessfully = this.serverConnectionHandler.CaseIsDisconnectedTryConnectWithNamedPipeServer();
            if (serverRespondedSuccessfully != ResponseCode.Success)
            {
                return (int)serverRespondedSuccessfully;
            }

            var message = this.requestSerializer.CreateFinishPendingPaymentsMessage(FinishTefSessionAction.UndoPayments);
            this.messageHandler.Write(message);

            this.remainingPayments = 0;
            this.startedPaymentOrAdministrativeTask = false;
            return (int)ResponseCode.Success;
        }


        public int EnviarParametro(string parametro, int acao)
        {
            if(parametro == null)
            {
                throw new ArgumentNullException(nameof(parametro), "Parâmetro inválido");
            }

            if(!Enum.IsDefined(typeof(OperationAction), acao) || acao == 0)
            {
                throw new ArgumentNullException(nameof(acao), "Ação inválida");
            }

            var result = this.serverConnectionHandler.CaseIsDisconnectedTryConnectWithNamedPipeServer();
            if (result != ResponseCode.Success)
            {
                return (int)result;
            }

            var message = this.requestSerializer.CreateRequestParameterMessage(parametro, acao);
            this.messageHandler.Write(message);

            return (int)ResponseCode.Success;
        }

        public int AutenticarPdv(string cnpj, int pdv, string chaveAutenticacao)
        {
            if (string.IsNullOrWhiteSpace(cnpj))
            {
                throw new ArgumentNullException(nameof(cnpj), "cnpj inválido");
            }

            if (pdv <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pdv), "Número inválido de pdv");
            }

            if (string.IsNullOrWhiteSpace(chaveAutenticacao))
            {
                throw new ArgumentNullException(nameof(chaveAutenticacao), "chaveAutenticacao inválida");
            }

            return (int)this.serverAuthenticator.Authenticate(cnpj, pdv, chaveAutenticacao);
        }

        public string SolicitarInformacoesPinpad(IRequisicaoInformacaoPinpad requisicaoPinpad)
        {
            if (requisicaoPinpad == null)
            {
                throw new ArgumentOutOfRangeException(nameof(requisicaoPinpad));
            }

            if (!Enum.IsDefined(typeof(PinpadInputType), requisicaoPinpad.TipoInformacaoPinpad) || requisicaoPinpad.TipoInformacaoPinpad == 0)
            {
                throw new ArgumentNullException(nameof(requisicaoPinpad), "Tipo de entrada pinpad inválido");
            }

            var message = this.requestSerializer.CreatePinpadInputRequest(requisicaoPinpad);

            IIteracaoTef result = this.messageHandler.WriteAndWaitResult(message);

            if (!(result is RespostaInformacaoPinpad))
            {
                return ((RespostaOperacaoRecusada)result).Motivo;
            }

            return ((RespostaInformacaoPinpad)result).PinpadInputValue;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Messages
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Norlavik.Gp.Api.Com.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string InitializingNorlavikGpPlus
        {
            get
            {
                return ResourceManager.GetString("InitializingNorlavikGpPlus", resourceCulture);
            }
        }
    }
    public class ProcessWrapper : ISystemProcess
    {
        public ProcessWrapper()
        {
        }

        public Boolean NorlavikGPIsWorking()
        {
            Process[] processList = Process.GetProcesses();

            return Array.Exists(processList, p => p.ProcessName.ToLower().StartsWith("norlavikgpplus"));
        }
    }
}
