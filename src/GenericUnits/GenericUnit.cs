using System;
using System.Xml.Serialization;
using ItrisLib;
using System.IO.Compression;

namespace GenericUnits
{
    /// <summary>
    /// Values are written into the hierarchy through ToString(), so renaming a member changes the
    /// output. The exporter drops units whose language is UNKNOWN.
    /// </summary>
    public enum UnitLanguage
    {
        SCL,    // SCL - сгенерированные XML из SCL блоков
        STL,    // STL - голый текст STL и SCL
        DB,     // DB - XML для всех типов DB
        GRAPH,  // FCD - CFC XML из SIMATIC Manager
        CFC,    // CFC - CFC XML из PCS
        RSE,    // RSE - XML заменяемый при резервном копировании
        FCP,    // FCP - XML для символических таблиц
        FLD,    // FLD - ПЛК ШНДЭ
        DIF,    // DIF - XML из PluginBraim для разности блоков
        LADDER, // LADDER - XML из контейнера с LAD контентом
        IL,     // IL - STL из контейнера с IL контентом
        ST,     // ST - SCL из контейнера с ST контентом
        FBD,    // FBD - груфический FBD/Ladder язык
        SFC,    // SFC - вложение в FC графическое
        UNKNOWN,
        TT,     // Trend Table
        UDT,    // UDT
        RAW,    // RAW Format (single xml symbols file)
    };

    /// <summary>
    /// Written through ToString() like UnitLanguage. Units whose type is UNKNOWN are dropped.
    /// </summary>
    public enum UnitType
    {
        OB,         // OB - обработка событий REL+IDB+HDR+[LAD|FBD|STL|SCL]
        DB,         // DB - обычная блок данных REL+IDB+SDB_*.JSON
        DFB,        // DFB - Data Function Block для  xml S7T - STL, xml  FCD - FBD/LAD, DB -DB/UDT
        DDT,        // DDT - Data Declaration Type для xml DB и S7DCL
        IODDT,      // IODDT для xml DB и S7EDS
        FC,         // FC - функции REL+IDB+NW+[LAD|FBD|STL|SCL|GRAPH]
        FB,         // FB - функциональный блок REL+IDB+NW+[LAD|FBD|STL|SCL|GRAPH]
        PROGRAM,    // PROGRAM - разриал программ из проекта
        TT,         // TT - Trend Table
        UDT,        // UDT - User Define Type
        NETWORK,    // NETWORK - FCD подблоки
        CONF,       // CONF - Конфигурация rsxml.json
        SPE,        // SPE - txt символы спецблоков
        UNKNOWN
    };
    /// <summary>
    /// Lower-cased ToString() becomes the device template, e.g. "tia" or "unknow".
    /// </summary>
    public enum CPUType
    {
        TIA,
        S7,
        UNKNOW
    }
}
