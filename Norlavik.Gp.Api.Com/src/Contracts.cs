/*
 * Defines the seams for checking that the manager process runs and for parsing its reply text into
 * an IIteracaoTef.
 */
using Norlavik.Gp.Api.Com.Model;

namespace Norlavik.Gp.Api.Com
{
    public interface ISystemProcess
    {
        bool NorlavikGPIsWorking();
    }

    internal interface IResponseSerializer
    {
        IIteracaoTef Deserialize(string responseMessage);
    }
}
