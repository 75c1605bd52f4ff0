using Solribex.Framework.Modelo;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilNenhum;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulicoDoisProdutos;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulicoTresProdutos;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilIsoBus;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilSimulado;
using ComandoFertil = Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil;

/// <summary>
/// Classe Adaptador de Dado para Modelo e Modelo para Dado
/// </summary>
public static class AdaptadorControladorFertil
{
    /// <summary>
    /// Conversor de Dado para modelo
    /// </summary>
    /// <param name="taxa"></param>
    /// <returns></returns>
    public static Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil.TaxaVariadaColuna
        CriarModelo(this TaxaVariadaColuna taxa) =>
        taxa;

    /// <summary>
    /// Conversor de Modelo para Dado
    /// </summary>
    /// <param name="taxa"></param>
    /// <returns></returns>
    public static Mensagens.Fertil.TaxaVariadaColuna
        CriarDado(this Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil.TaxaVariadaColuna taxa) =>
        taxa;

    /// <summary>
    /// Criando Dado Fertil, Fertil None
    /// </summary>
    /// <param name="comando"></param>
    /// <returns></returns>
    public static ComandoFertilNenhum
        CriarDadoFertilNenhum(this Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil comando) =>
        new();

    /// <summary>
    /// Criando Dado Fertil, Fertil Motor Elétrico
    /// </summary>
    /// <param name="comando"></param>
    /// <returns></returns>
    public static ComandoFertilMotorPosicional
        CriarDadoFertilMotorEletrico(this Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil comando) =>
        comando.TaxaVariada ?
            new ComandoFertilMotorPosicional(CriarDado(comando.TaxaVariadaColunaP1)) :
            new ComandoFertilMotorPosicional(comando.DoseProduto1);

    /// <summary>
    /// Criando Dado Fertil, Fertil Motor Hidraulico
    /// </summary>
    /// <param name="comando"></param>
    /// <returns></returns>
    public static ComandoFertilMotorHidraulico
        CriarDadoFertilMotorHidraulico(this Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil comando) =>
        comando.TaxaVariada ?
            new ComandoFertilMotorHidraulico(CriarDado(comando.TaxaVariadaColunaP1)) :
            new ComandoFertilMotorHidraulico(comando.DoseProduto1);

    /// <summary>
    /// Conversor de Dado para Comando Fertil, Tipo Nenhum
    /// </summary>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil
        CriarModelo(this ComandoFertilNenhum dado) =>
        new();

    /// <summary>
    /// Conversor de Dado para Comando Fertil, Tipo Posicional
    /// </summary>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil
        CriarModelo(this ComandoFertilMotorPosicional dado) =>
        dado.TaxaVariada ?
            new Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil(CriarModelo(dado.TaxaVariadaColunaP1)) :
            new Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil(
                dado.DoseProduto1);

    /// <summary>
    /// Conversor de Dado para Comando Fertil, Tipo Hidraulico
    /// </summary>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil
        CriarModelo(this ComandoFertilMotorHidraulico dado) =>
        dado.TaxaVariada ?
            new Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil(CriarModelo(dado.TaxaVariadaColunaP1)) :
            new Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil(
                dado.DoseProduto1);

    /// <summary>
    /// Conversor de Dado para Modelo
    /// </summary>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static ComandoFertil
        CriarModelo(this ComandoFertilPeso dado)
    {
        // Only Produto1 and Produto2 are tested explicitly. Every other product value, including
        // any added later, ends in the product 3 branch.
        if (dado.EnumProduto == EnumProduto.Produto1)
        {
            // The number of turns comes from the weight message itself. The volume overload below
            // takes it as a separate argument instead.
            return ComandoFertil.CalibrarProduto1(
                dado.RpmTeste,
                dado.QuantidadeDeVoltas,
                dado.Secao);
        }
        else if (dado.EnumProduto == EnumProduto.Produto2)
        {
            return ComandoFertil.CalibrarProduto2(
                dado.RpmTeste,
                dado.QuantidadeDeVoltas,
                dado.Secao);
        }

        // This is the fallback for any value that is neither Produto1 nor Produto2.
        return ComandoFertil.CalibrarProduto3(
                dado.RpmTeste,
                dado.QuantidadeDeVoltas,
                dado.Secao);
    }

    /// <summary>
    /// Conversor de Dado para Modelo
    /// </summary>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static ComandoFertil
        CriarModelo(this ComandoFertilTestRpm dado)
    {
        // This uses the same product selection as the weight calibration, with product 3 as the
        // fallback for any other value.
        if (dado.EnumProduto == EnumProduto.Produto1)
        {
            // The maximum speed and the motor run time are passed through unchanged.
            return ComandoFertil.RpmMaximoProduto1(
                dado.RpmMaximo,
                dado.TempoParaMotorRodar,
                dado.Secao);
        }
        else if (dado.EnumProduto == EnumProduto.Produto2)
        {
            return ComandoFertil.RpmMaximoProduto2(
                dado.RpmMaximo,
                dado.TempoParaMotorRodar,
                dado.Secao);
        }

        // This is the fallback for any value that is neither Produto1 nor Produto2.
        return ComandoFertil.RpmMaximoProduto3(
            dado.RpmMaximo,
            dado.TempoParaMotorRodar,
            dado.Secao);
    }

    /// <summary>
    /// Conversor de Dado para Modelo
    /// </summary>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static ComandoFertil
        CriarModelo(this ComandoFertilVelocidadeSimulada dado)
    {
        // The simulated speed is read from the message and converted to int before the model
        // command is built. The three doses are passed through unchanged.
        return ComandoFertil.VelocidadeSimulada((int)dado.VelocidadeSimulada.Value, dado.Dose1, dado.Dose2, dado.Dose3);
    }

    /// <summary>
    /// Conversor de Dado para Modelo
    /// </summary>
    /// <param name="dado"></param>
    /// <param name="voltas"></param>
    /// <returns></returns>
    public static ComandoFertil
        CriarModelo(this ComandoFertilVolume dado, int voltas)
    {
        // A volume calibration is built as the same calibration command as a weight calibration.
        // Only the source of the turn count differs, because it is supplied by the caller.
        if (dado.EnumProduto == EnumProduto.Produto1)
        {
            // Here the number of turns is the caller's voltas argument, not a value taken from the
            // message.
            return ComandoFertil.CalibrarProduto1(
                dado.RpmTeste,
                voltas,
                dado.Secao);
        }
        else if (dado.EnumProduto == EnumProduto.Produto2)
        {
            return ComandoFertil.CalibrarProduto2(
                dado.RpmTeste,
                voltas,
                dado.Secao);
        }

        // This is the fallback for any value that is neither Produto1 nor Produto2.
        return ComandoFertil.CalibrarProduto3(
            dado.RpmTeste,
            voltas,
            dado.Secao);
    }

    /// <summary>
    /// Criando Dado Fertil, Fertil Motor Hidraulico Dois Produtos
    /// </summary>
    /// <param name="comando"></param>
    /// <returns></returns>
    public static ComandoFertilMotorHidraulicoDoisProdutos
        CriarDadoFertilMotorHidraulicoDoisProdutos(this ComandoFertil comando) =>
        comando.TaxaVariada ?
            new ComandoFertilMotorHidraulicoDoisProdutos(CriarDado(comando.TaxaVariadaColunaP1)) :
            new ComandoFertilMotorHidraulicoDoisProdutos(comando.DoseProduto1);

    /// <summary>
    /// Criando Dado Fertil, Fertil Motor Hidraulico Tres Produtos
    /// </summary>
    /// <param name="comando"></param>
    /// <returns></returns>
    public static ComandoFertilMotorHidraulicoTresProdutos
        CriarDadoFertilMotorHidraulicoTresProdutos(this ComandoFertil comando) =>
        comando.TaxaVariada ?
            new ComandoFertilMotorHidraulicoTresProdutos(CriarDado(comando.TaxaVariadaColunaP1)) :
            new ComandoFertilMotorHidraulicoTresProdutos(comando.DoseProduto1);

    /// <summary>
    /// Criando Dado Fertil, Fertil IsoBus
    /// </summary>
    /// <param name="comando"></param>
    /// <returns></returns>
    public static ComandoFertilIsoBus
        CriarDadoFertilIsoBus(this ComandoFertil comando) =>
        comando.TaxaVariada ?
            new ComandoFertilIsoBus(CriarDado(comando.TaxaVariadaColunaP1)) :
            new ComandoFertilIsoBus(comando.DoseProduto1);

    /// <summary>
    /// Conversor de Dado para Modelo: a rotação do pedido sobre a dose ou taxa variada do comando atual
    /// </summary>
    /// <param name="comando"></param>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static ComandoFertil
        CriarModelo(this ComandoFertilRPM comando, ComandoFertilDoseProduto1 dado) =>
        (dado.TaxaVariada ?
            new ComandoFertil(CriarModelo(dado.TaxaVariadaColunaP1)) :
            new ComandoFertil(dado.DoseProduto1)) with { Rpm = comando.Rpm };

    /// <summary>
    /// Conversor de Dado para Modelo: a taxa variada do mapa, mantendo a dose do comando atual
    /// </summary>
    /// <param name="comando"></param>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static ComandoFertil
        CriarModelo(this ComandoFertilImportShapeMap comando, ComandoFertilDoseProduto1 dado) =>
        new ComandoFertil(CriarModelo(comando.TaxaVariadaColunaP1)) with { DoseProduto1 = dado.DoseProduto1 };

    /// <summary>
    /// Conversor de Dado para Modelo, Simulado
    /// </summary>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static ComandoFertil
        CriarModelo(this ComandoFertilSimulado dado) =>
        ComandoFertil.VelocidadeSimulada((int)dado.VelocidadeSimulada.Value, dado.DoseProduto1, 0, 0);

    /// <summary>
    /// Conversor de Dado para Modelo, Simulado Dose Real
    /// </summary>
    /// <param name="dado"></param>
    /// <returns></returns>
    public static ComandoFertil
        CriarModelo(this ComandoFertilSimuladoDoseReal dado) =>
        new(dado.DoseProduto1);
}
