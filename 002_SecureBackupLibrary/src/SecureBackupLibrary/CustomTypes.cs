/*
 * Shared enumerations for log levels, parameter types, mail connection, size units, file access
 * mode, age references and file flags. It also declares the interface through which an editing
 * control reads and writes a parameter value as a string.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Management;
using System.Net.Mail;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib;

namespace SecureBackupLibrary
{
	#region Enumerations

    /// <summary>
    /// Stored as its integer value, from Normal 0 to Critical 2, for example as the first part of
    /// Parameter_LogLevel's "level.detail" text.
    /// </summary>
    public enum ELogLevel_Level
    {
        Normal,
        Warning,
        Critical
    }

    public enum EParameterType
    {
        Unknown,
        Drive,
        Path,
        Percent,
        Text,
        Boolean,
        DateTime,
        LogLevel,
        EMail,
        SMTP,
        Age,
        Enum,
        Schedule,
        License,
        Service,
        Password,
        Size,
        Numeric,
        File
    }

    public enum ESMPT_ConnectionType
    {
        Normal,
        SSL
    }

    public enum ESize_Unit
    {
        Byte,
        KByte,
        MByte,
        GByte
    }

    public enum ELogLevel_Detail
    {
        Detail,
        Summary
    }

    public enum FileManagerType
    {
        Win32,
        DotNet
    }

    /// <summary>
    /// DontUse is -1, so the remaining members count from Now at 0 to FirstOfYear at 4.
    /// </summary>
    public enum EAge_TimeReference
    {
        DontUse = -1,
        Now,
        Midnight,
        FirstOfWeek,
        FirstOfMonth,
        FirstOfYear
    }


    /// <summary>
    /// Checked and Unchecked are fixed at 1 and 0 and DontUse at -1. These integers are written
    /// into the enum option strings of the archive-flag parameter.
    /// </summary>
    public enum EFileFlag
    {
        DontUse = - 1,
        Checked = 1,
        Unchecked = 0
    }


    #endregion

    #region Public Interfaces

    /// <summary>
    /// Values pass through this interface only as strings, and ControllerValueChanged is raised by
    /// the control when its value changes.
    /// </summary>
    public interface IParameterController
	{
		void SetOptionalAttributes(string attributes);
		void SetDescription(string description);
		void SetValue(string value);
		string GetValue();
        string CheckValue();
        EParameterType GetParameterType();

		event EventHandler ControllerValueChanged;
	}

	#endregion



}
