using System;
using ZalveFen;
using System.Net.NetworkInformation;
using DeviceManager.PacketRes;
using DeviceManager.Properties;

namespace DeviceManager
{
    #region Наборы данных для взаимодействия с хостом
    //------------------------------------------------------------------------------------------------------

    public delegate bool BoolCallInt(int val);

    public delegate bool BoolCallByteArr(Byte[] data);
    public delegate int IntCallByteArr(Byte[] data);
    public delegate void VoidCallByteArr(Byte[] data);
    public delegate void VoidCallHostMsgIDObjParams(HostMsgID cmd, params object[] objArr);

    public delegate object GetObj(Host h);
    //------------------------------------------------------------------------------------------------------
    #endregion



#region Перечисления

    public enum HostMsgID : byte
    {
        nullMsg = 0,
        getData,
        setData,
        setDefault,
        setTime,
        scanDev,
        getDev,
        setDev,
        getHis,
        clrHis,
        clrAl,
        rdr,
        getSnmpData,
        setSnmpData,
        jmpLdr = 254,
        getInfo
    };

    /// <summary>
    /// Numbered 0 to 6 in declaration order. Loader writes this value as its single message-ID
    /// byte, so reordering members changes what is sent.
    /// </summary>
    public enum LdrMsg : byte
    {
        MSG_VER = 0,
        MSG_APP,
        MSG_APP_END,
        MSG_SAVE_CONF,
        MSG_LDR,
        MSG_LDR_END,
        MSG_RST
    };

    /// <summary>
    /// Values follow declaration order from 0x00, so inserting a member shifts every later ID. As
    /// declared, Nodes is 0x07 and SnmpData is 0x1B.
    /// </summary>
    public enum ParamID : byte
    {
        //Учетная информация (Category 0)
        Ver = 0x00,                   //Версия прибора и прошивки
        MACaddress,                   //MAC-адрес прибора
        IPaddress,                    //IP-адрес прибора
        Mask,                         //Маска сети
        Gateway,                      //Шлюз
        Mode,                         //Режим работы прибора
        TxName,                       //Имя выходного потока

        Nodes,                        //Информация о нодах
        HTML_Port,                    //Номер порта Web-сервера

        UDP_Port,                     //Номер UDP-порта
        HTMLlogin,                    //Логин для входа в ВЕБ-режим
        HTMLpass,                     //Пароль в ВЕБ-режим
        CmdPass,                      //Пароль для доступа к командам
        //(для всех программных интерфейсов) 
        //GSM данные
        GSM_PhoneNr,                  //Телефоны для SMS оповещения
        GSM_RepeatTime,               //Таймаут повторных попыток для SMS   
        GSM_SMS_Lang,                 //Язык для SMS-сообщений

        Daylight,                       //Вкл/выкл летнего времени
        DateTime,                   //Текущее Дата и Время

        NodeData,                     //Информация об конкретной ноде
        HisData,                      //Данные истории и параметры 

        AddPar,                       //Дополнительные параметры
        DnsAddr,                    //DNS address
        SmtpServer,                //SMTP server
        Email,                      //E-mail addr

        RS232,
        RstTime,                //время перезагрузки
        RawData,
        SnmpData
    };

#endregion

}
