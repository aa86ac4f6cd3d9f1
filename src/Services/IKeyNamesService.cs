/*
 * Contract returning arrays of key names for the key list, gyro and PC layouts, and for FC, SFC,
 * N64 and NGC. Each getter has two overloads, one keyed by a language code string and one by an
 * isJapanese flag. Only the list, gyro and PC getters also take isDs4.
 */
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    public interface IKeyNamesService
    {
        string[] GetKeyNamesList(string langCode, bool isDs4);
        string[] GetKeyNamesGyro(string langCode, bool isDs4);
        string[] GetKeyNamesPC(string langCode, bool isDs4);
        string[] GetKeyNamesFC(string langCode);
        string[] GetKeyNamesSFC(string langCode);
        string[] GetKeyNamesN64(string langCode);
        string[] GetKeyNamesNGC(string langCode);
        
        string[] GetKeyNamesList(bool isDs4, bool isJapanese);
        string[] GetKeyNamesGyro(bool isDs4, bool isJapanese);
        string[] GetKeyNamesPC(bool isDs4, bool isJapanese);
        string[] GetKeyNamesFC(bool isJapanese);
        string[] GetKeyNamesSFC(bool isJapanese);
        string[] GetKeyNamesN64(bool isJapanese);
        string[] GetKeyNamesNGC(bool isJapanese);
    }
}
