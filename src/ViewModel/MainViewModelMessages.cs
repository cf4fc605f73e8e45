/*
 * Declares message types built on MVVM Light's message classes for trace, configuration, time-unit
 * and grid events. Several derive from NotificationMessage and use its notification string as the
 * payload. For the open, save and superimpose messages that string is a file name, and for the
 * grid-reset message it is a fixed keyword. The others carry their data in properties or, for
 * DataResetMessage and DecoderConfigMessage, only in their type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Win32;
using MPModel.Resources;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Utils;
using SymeRex.ViewModel.TraceViewModels;
using System.Collections;
using Alphaleonis.Win32.Filesystem;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

namespace SymeRex.ViewModel
{
    public class CloseTraceMessage
    {
        public bool Abort { get; set; }
        public CloseTraceMessage(bool abort)
        {
            Abort = abort;
        }
    }
    public class DecoderConfigMessage
    {
        public DecoderConfigMessage()
        {
        }
    }
    public class OpenTraceMessage : NotificationMessage
    {
        public OpenTraceMessage(string fileName) : base(fileName)
        {
        }
    }
    public class SaveTraceMessage : NotificationMessage
    {
        public SaveTraceMessage(string fileName) : base(fileName)
        {
        }
    }
    public class SaveTraceBetweenCursorsMessage : NotificationMessage
    {

        public double FirstDate { get; set; }
        public double SecondDate { get; set; }
        /// <summary>
        /// The file name goes into the notification string; the two dates are stored unchanged, and
        /// nothing here checks that FirstDate precedes SecondDate.
        /// </summary>
        public SaveTraceBetweenCursorsMessage(string filename, double firstDate, double secondDate) : base(filename)
        {
            FirstDate = firstDate;
            SecondDate = secondDate;
        }
    }
    public class SuperimposeMessage : NotificationMessage
    {
        public SuperimposeMessage(string fileName) : base (fileName)
        {
        }

        /// <summary>
        /// Not set by the constructor, so it stays null until a sender assigns it; the notification
        /// string holds one file name alongside it.
        /// </summary>
        public IEnumerable<string> Files { get; set; }
    }

    public class DataResetMessage : MessageBase
    {
        public DataResetMessage()
        {
        }
    }

    public class EtuChangedMessage : PropertyChangedMessage<bool>
    {
        /// <summary>
        /// The constructor does not force this name onto the message; the caller passes the
        /// property name, so a comparison against PROPERTYNAME only matches when the sender passed
        /// it.
        /// </summary>
        public const string PROPERTYNAME = "IsEtuActivated";

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="EtuChangedMessage" /> class.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <param name="propertyName"></param>
        public EtuChangedMessage(bool oldValue, bool newValue, string propertyName) : base(oldValue, newValue, propertyName)
        {
        }
    }

    public class TimeUnitNotification : NotificationMessage
    {
        /// <summary>
        /// The notification string is meant to be one of these three, but the constructor accepts
        /// any string.
        /// </summary>
        public const string CLKTIME = "CLKTIMEUNIT";
        public const string NSTIME = "NSTIMEUNIT";
        public const string ETUTIME = "ETUTIMEUNIT";

        public TimeUnitNotification(string notification) : base(notification)
        {
        }
    }

    public class GridResetMessage : NotificationMessage
    {
        /// <summary>
        /// Every GridResetMessage carries this same notification text; the group list is stored by
        /// reference as given, null included.
        /// </summary>
        private const string ResetGroupList = "ResetGroupList";
        public List<String> GroupList { get; set; }

        public GridResetMessage(List<string> groupList) : base(ResetGroupList)
        {
            GroupList = groupList;
        }
    }
}
