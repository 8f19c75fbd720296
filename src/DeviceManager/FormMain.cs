/*
 * A WinForms monitor that reaches field devices in one of three ways: through a network host over
 * UDP broadcast, through that host's raw-frame redirect, or directly over a serial port. It shows
 * the devices as a tree with a parameter grid, history, HTML reports and firmware loading. A
 * static UDP listener queues incoming datagrams, and timerUdpIn hands them to the current Host on
 * the UI thread. While Run is on, each timer1 tick calls reqCall: SendUdpMsg for a host, or
 * SendSerial, which has CreateReq fill serialTxBuff for the serial thread or the raw UDP sender.
 * Replies are unstuffed, parsed into DevCtr entries in deviceArray and shown through
 * currHost_NodeRenew.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Deployment.Application;
using System.IO;
using System.Drawing.Drawing2D;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using ZalveFen;
using System.Globalization;

namespace DeviceManager
{
    public class FormMain : Form
    {
        /// <summary>
        /// Device shown in the detail panel. It is set when a child tree node is selected, and
        /// cleared when the root is selected or the raw session restarts. Edit, the command
        /// buttons, the Sort toggle and SetDataToDev all act on it.
        /// </summary>
        private ZalveFen.TPv3.Device currDev;

        /// <summary>
        /// Markers for a threshold's two flags. FillDevForm, RefreshDevForm and the report print
        /// "[x y] limit", where x is the RF-block flag and y the alarm flag. Each is OnSym when set
        /// and OffSym when clear.
        /// </summary>
        private const string OffSym = "□";
        private const string OnSym = "■";
        /// <summary>
        /// The value repeatCounter is refilled to on start, on refresh and on every parsed host
        /// reply. SendUdpMsg lowers it by one per successful request, so with 1 it goes 1, then 0,
        /// and stays at 0 until the next reply.
        /// </summary>
        private const int REPEAT_MAX = 1;

        #region Windows Form Designer generated code

        /// <summary>
        /// Owns the timers, the serial port, the context menus and the tab image list, so one
        /// Dispose call releases them all.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonDevEx;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonStart;
        private System.Windows.Forms.ToolStripButton toolStripButtonRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonEdit;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Panel panelHost;
        /// <summary>
        /// Polling clock. The designer sets 2000 ms, and the start methods change it to 1500
        /// (host), 1000 (raw) or 800 (serial). It keeps ticking while Run is off; timer1_Tick then
        /// only counts enableForm down.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.TextBox textBoxHostInfo;
        private System.Windows.Forms.TextBox textBoxMsgInfo;
        private System.Windows.Forms.Panel panelDev;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.TextBox textBoxAttr;
        private System.Windows.Forms.TextBox textBoxWarn;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Panel panelBtn;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textBoxName;
        /// <summary>
        /// Opened by SerialPortThread on the port name picked in the device dialog, at 57600 baud.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.Panel panelHistory;
        private System.Windows.Forms.TextBox textBoxHistory;
        private System.Windows.Forms.Panel panelHisBtn;
        private System.Windows.Forms.Button buttonHisClear;
        private System.Windows.Forms.Button buttonHisRead;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton toolStripButtonReport;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripLang;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEn;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemRu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDef;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.Button buttonClrAl;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVal;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMin;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMax;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnUnit;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripRaw;
        private System.Windows.Forms.ToolStripMenuItem rawModeToolStripMenuItem;
        /// <summary>
        /// No Interval is set, so it ticks at the WinForms default of 100 ms once
        /// ReceiveUdpMessages starts it.
        /// </summary>
        private System.Windows.Forms.Timer timerUdpIn;

        /// <summary>
        /// Disposing the container releases the timers, the serial port and the menus before the
        /// base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree, wires the event handlers and applies localized texts and layout
        /// from the form's resources. The constructor calls it after choosing the UI culture, so
        /// ApplyResources reads the selected language.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.panelDev = new System.Windows.Forms.Panel();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.textBoxAttr = new System.Windows.Forms.TextBox();
            this.textBoxWarn = new System.Windows.Forms.TextBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnMin = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnMax = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnUnit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panelBtn = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.panelHost = new System.Windows.Forms.Panel();
            this.textBoxHostInfo = new System.Windows.Forms.TextBox();
            this.panelHistory = new System.Windows.Forms.Panel();
            this.textBoxHistory = new System.Windows.Forms.TextBox();
            this.panelHisBtn = new System.Windows.Forms.Panel();
            this.buttonClrAl = new System.Windows.Forms.Button();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.buttonHisClear = new System.Windows.Forms.Button();
            this.buttonHisRead = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.textBoxMsgInfo = new System.Windows.Forms.TextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonDevEx = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonStart = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonEdit = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonReport = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.contextMenuStripLang = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemDef = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEn = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemRu = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripRaw = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.rawModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerUdpIn = new System.Windows.Forms.Timer(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.panelDev.SuspendLayout();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panelHost.SuspendLayout();
            this.panelHistory.SuspendLayout();
            this.panelHisBtn.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.contextMenuStripLang.SuspendLayout();
            this.contextMenuStripRaw.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            // 
            // splitContainer2
            // 
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.treeView1);
            this.splitContainer2.Panel2.Controls.Add(this.panelDev);
            this.splitContainer2.Panel2.Controls.Add(this.panelHost);
            // 
            // treeView1
            // 
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.HideSelection = false;
            this.treeView1.ImageKey = ResourceStrings.MacStr;
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageKey = ResourceStrings.MacStr;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView1_KeyDown);
            this.treeView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseUp);
            // 
            // panelDev
            // 
            this.panelDev.Controls.Add(this.splitContainer3);
            this.panelDev.Controls.Add(this.panel1);
            resources.ApplyResources(this.panelDev, "panelDev");
            this.panelDev.Name = "panelDev";
            // 
            // splitContainer3
            // 
            resources.ApplyResources(this.splitContainer3, "splitContainer3");
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Panel1.Controls.Add(this.splitContainer5);
            this.splitContainer3.Panel2.Controls.Add(this.dataGridView1);
            this.splitContainer3.Panel2.Controls.Add(this.panelBtn);
            // 
            // splitContainer5
            // 
            resources.ApplyResources(this.splitContainer5, "splitContainer5");
            this.splitContainer5.Name = "splitContainer5";
            this.splitContainer5.Panel1.Controls.Add(this.textBoxAttr);
            this.splitContainer5.Panel2.Controls.Add(this.textBoxWarn);
            // 
            // textBoxAttr
            // 
            this.textBoxAttr.BackColor = System.Drawing.SystemColors.Info;
            this.textBoxAttr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.textBoxAttr, "textBoxAttr");
            this.textBoxAttr.Name = "textBoxAttr";
            this.textBoxAttr.ReadOnly = true;
            this.textBoxAttr.TabStop = false;
            // 
            // textBoxWarn
            // 
            this.textBoxWarn.BackColor = System.Drawing.SystemColors.Info;
            this.textBoxWarn.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.textBoxWarn, "textBoxWarn");
            this.textBoxWarn.Name = "textBoxWarn";
            this.textBoxWarn.ReadOnly = true;
            this.textBoxWarn.TabStop = false;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeColumns = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Info;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.ColumnVal,
            this.ColumnMin,
            this.ColumnMax,
            this.ColumnUnit});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView1.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView1.GridColor = System.Drawing.SystemColors.GrayText;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.ShowCellErrors = false;
            this.dataGridView1.ShowCellToolTips = false;
            this.dataGridView1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_ColumnHeaderMouseClick);
            this.dataGridView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseDoubleClick);
            this.dataGridView1.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dataGridView1_RowsAdded);
            // 
            // ColumnName
            // 
            this.ColumnName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.ColumnName, "ColumnName");
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            this.ColumnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnVal
            // 
            this.ColumnVal.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.ColumnVal, "ColumnVal");
            this.ColumnVal.Name = "ColumnVal";
            this.ColumnVal.ReadOnly = true;
            this.ColumnVal.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnMin
            // 
            this.ColumnMin.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.ColumnMin, "ColumnMin");
            this.ColumnMin.Name = "ColumnMin";
            this.ColumnMin.ReadOnly = true;
            this.ColumnMin.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnMax
            // 
            this.ColumnMax.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.ColumnMax, "ColumnMax");
            this.ColumnMax.Name = "ColumnMax";
            this.ColumnMax.ReadOnly = true;
            this.ColumnMax.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnUnit
            // 
            this.ColumnUnit.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.ColumnUnit, "ColumnUnit");
            this.ColumnUnit.Name = "ColumnUnit";
            this.ColumnUnit.ReadOnly = true;
            this.ColumnUnit.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // panelBtn
            // 
            resources.ApplyResources(this.panelBtn, "panelBtn");
            this.panelBtn.Name = "panelBtn";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.textBoxName);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // textBoxName
            // 
            resources.ApplyResources(this.textBoxName, "textBoxName");
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.ReadOnly = true;
            // 
            // panelHost
            // 
            this.panelHost.Controls.Add(this.textBoxHostInfo);
            this.panelHost.Controls.Add(this.panelHistory);
            resources.ApplyResources(this.panelHost, "panelHost");
            this.panelHost.Name = "panelHost";
            // 
            // textBoxHostInfo
            // 
            this.textBoxHostInfo.BackColor = System.Drawing.SystemColors.Info;
            resources.ApplyResources(this.textBoxHostInfo, "textBoxHostInfo");
            this.textBoxHostInfo.Name = "textBoxHostInfo";
            this.textBoxHostInfo.ReadOnly = true;
            // 
            // panelHistory
            // 
            this.panelHistory.Controls.Add(this.textBoxHistory);
            this.panelHistory.Controls.Add(this.panelHisBtn);
            resources.ApplyResources(this.panelHistory, "panelHistory");
            this.panelHistory.Name = "panelHistory";
            // 
            // textBoxHistory
            // 
            this.textBoxHistory.BackColor = System.Drawing.SystemColors.Info;
            resources.ApplyResources(this.textBoxHistory, "textBoxHistory");
            this.textBoxHistory.Name = "textBoxHistory";
            this.textBoxHistory.ReadOnly = true;
            // 
            // panelHisBtn
            // 
            this.panelHisBtn.Controls.Add(this.buttonClrAl);
            this.panelHisBtn.Controls.Add(this.buttonUpdate);
            this.panelHisBtn.Controls.Add(this.buttonHisClear);
            this.panelHisBtn.Controls.Add(this.buttonHisRead);
            resources.ApplyResources(this.panelHisBtn, "panelHisBtn");
            this.panelHisBtn.Name = "panelHisBtn";
            // 
            // buttonClrAl
            // 
            this.buttonClrAl.ImageKey = ResourceStrings.MacStr;
            resources.ApplyResources(this.buttonClrAl, "buttonClrAl");
            this.buttonClrAl.Name = "buttonClrAl";
            this.buttonClrAl.UseVisualStyleBackColor = true;
            this.buttonClrAl.Click += new System.EventHandler(this.buttonClrAl_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.ImageKey = ResourceStrings.MacStr;
            resources.ApplyResources(this.buttonUpdate, "buttonUpdate");
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // buttonHisClear
            // 
            this.buttonHisClear.ImageKey = ResourceStrings.MacStr;
            resources.ApplyResources(this.buttonHisClear, "buttonHisClear");
            this.buttonHisClear.Name = "buttonHisClear";
            this.buttonHisClear.UseVisualStyleBackColor = true;
            this.buttonHisClear.Click += new System.EventHandler(this.buttonHisClear_Click);
            // 
            // buttonHisRead
            // 
            this.buttonHisRead.ImageKey = ResourceStrings.MacStr;
            resources.ApplyResources(this.buttonHisRead, "buttonHisRead");
            this.buttonHisRead.Name = "buttonHisRead";
            this.buttonHisRead.UseVisualStyleBackColor = true;
            this.buttonHisRead.Click += new System.EventHandler(this.buttonHisRead_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.ImageList = new System.Windows.Forms.ImageList(this.components);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.textBoxMsgInfo);
            this.tabPage1.ImageKey = ResourceStrings.MacStr;
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.ToolTipText = ResourceStrings.MacStr;
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // textBoxMsgInfo
            // 
            resources.ApplyResources(this.textBoxMsgInfo, "textBoxMsgInfo");
            this.textBoxMsgInfo.Name = "textBoxMsgInfo";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonDevEx,
            this.toolStripSeparator1,
            this.toolStripButtonStart,
            this.toolStripButtonRefresh,
            this.toolStripSeparator2,
            this.toolStripButtonEdit,
            this.toolStripLabel1,
            this.toolStripSeparator3,
            this.toolStripButtonReport});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripButtonDevEx
            // 
            this.toolStripButtonDevEx.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDevEx.Image = global::DeviceManager.Properties.Resources.Device32x32;
            resources.ApplyResources(this.toolStripButtonDevEx, "toolStripButtonDevEx");
            this.toolStripButtonDevEx.Name = "toolStripButtonDevEx";
            this.toolStripButtonDevEx.Click += new System.EventHandler(this.toolStripButtonDevEx_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripButtonStart
            // 
            this.toolStripButtonStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStart.Image = global::DeviceManager.Properties.Resources.Stop32x32;
            resources.ApplyResources(this.toolStripButtonStart, "toolStripButtonStart");
            this.toolStripButtonStart.Name = "toolStripButtonStart";
            this.toolStripButtonStart.Click += new System.EventHandler(this.toolStripButtonStart_Click);
            // 
            // toolStripButtonRefresh
            // 
            this.toolStripButtonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRefresh.Image = global::DeviceManager.Properties.Resources.Refresh32x32;
            resources.ApplyResources(this.toolStripButtonRefresh, "toolStripButtonRefresh");
            this.toolStripButtonRefresh.Name = "toolStripButtonRefresh";
            this.toolStripButtonRefresh.Click += new System.EventHandler(this.toolStripButtonRefresh_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripButtonEdit
            // 
            this.toolStripButtonEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonEdit, "toolStripButtonEdit");
            this.toolStripButtonEdit.Image = global::DeviceManager.Properties.Resources.Edit32x32;
            this.toolStripButtonEdit.Name = "toolStripButtonEdit";
            this.toolStripButtonEdit.Click += new System.EventHandler(this.toolStripButtonEdit_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripLabel1.Image = global::DeviceManager.Properties.Resources.logo32x96;
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.toolStripLabel1_MouseUp);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // toolStripButtonReport
            // 
            this.toolStripButtonReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonReport.Image = global::DeviceManager.Properties.Resources.Rep32x32;
            resources.ApplyResources(this.toolStripButtonReport, "toolStripButtonReport");
            this.toolStripButtonReport.Name = "toolStripButtonReport";
            this.toolStripButtonReport.Click += new System.EventHandler(this.toolStripButtonReport_Click);
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // timer1
            // 
            this.timer1.Interval = 2000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // serialPort1
            // 
            this.serialPort1.BaudRate = 57600;
            // 
            // contextMenuStripLang
            // 
            this.contextMenuStripLang.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDef,
            this.toolStripMenuItemEn,
            this.toolStripMenuItemRu});
            this.contextMenuStripLang.Name = "contextMenuStripLang";
            resources.ApplyResources(this.contextMenuStripLang, "contextMenuStripLang");
            // 
            // toolStripMenuItemDef
            // 
            this.toolStripMenuItemDef.Name = "toolStripMenuItemDef";
            resources.ApplyResources(this.toolStripMenuItemDef, "toolStripMenuItemDef");
            this.toolStripMenuItemDef.Click += new System.EventHandler(this.toolStripMenuItemLang_Click);
            // 
            // toolStripMenuItemEn
            // 
            this.toolStripMenuItemEn.Name = "toolStripMenuItemEn";
            resources.ApplyResources(this.toolStripMenuItemEn, "toolStripMenuItemEn");
            this.toolStripMenuItemEn.Click += new System.EventHandler(this.toolStripMenuItemLang_Click);
            // 
            // toolStripMenuItemRu
            // 
            this.toolStripMenuItemRu.Name = "toolStripMenuItemRu";
            resources.ApplyResources(this.toolStripMenuItemRu, "toolStripMenuItemRu");
            this.toolStripMenuItemRu.Click += new System.EventHandler(this.toolStripMenuItemLang_Click);
            // 
            // contextMenuStripRaw
            // 
            this.contextMenuStripRaw.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rawModeToolStripMenuItem});
            this.contextMenuStripRaw.Name = "contextMenuStripRaw";
            resources.ApplyResources(this.contextMenuStripRaw, "contextMenuStripRaw");
            // 
            // rawModeToolStripMenuItem
            // 
            this.rawModeToolStripMenuItem.Name = "rawModeToolStripMenuItem";
            resources.ApplyResources(this.rawModeToolStripMenuItem, "rawModeToolStripMenuItem");
            this.rawModeToolStripMenuItem.Click += new System.EventHandler(this.rawModeToolStripMenuItem_Click);
            // 
            // timerUdpIn
            // 
            this.timerUdpIn.Tick += new System.EventHandler(this.timerUdpIn_Tick);
            // 
            // FormMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "FormMain";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.panelDev.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel1.PerformLayout();
            this.splitContainer5.Panel2.ResumeLayout(false);
            this.splitContainer5.Panel2.PerformLayout();
            this.splitContainer5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelHost.ResumeLayout(false);
            this.panelHost.PerformLayout();
            this.panelHistory.ResumeLayout(false);
            this.panelHistory.PerformLayout();
            this.panelHisBtn.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenuStripLang.ResumeLayout(false);
            this.contextMenuStripRaw.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Reads launch options once per process, before any form exists. A network-deployed launch
        /// looks only at the first activation argument. A normal launch scans every argument after
        /// the program path, so -l and -lu work only there.
        /// </summary>
        static FormMain()
        {
            string[] args = null;
            string editArg = "";
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                args = AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData;
                if (args != null && args.Length > 0) editArg = args[0];
            }
            else
            {
                args = Environment.GetCommandLineArgs();
                if (args != null && args.Length > 1)
                {
                    // "-lu" must be tested before "-l", because IndexOf("-l") == 0 also matches
                    // "-lu". A later -e argument overwrites an earlier one.
                    for (int i = 1; i < args.Length; i++)
                    {
                        if (args[i].IndexOf("-e") == 0)
                        {
                            editArg = args[i];
                        }
                        else if (args[i].IndexOf("-lu") == 0)
                        {
                            loadFromFile = updateFile = true;
                        }
                        else if (args[i].IndexOf("-l") == 0)
                        {
                            loadFromFile = true;
                        }
                    }
                }
            }
            // editArg must be -e followed by a bool literal; for example "-etrue" gives devEdit =
            // true. An empty editArg makes Substring throw, and "-e" alone or "-eyes" makes
            // bool.Parse throw. Both land in the catch, and devEdit ends false.
            try
            {
                if (editArg.Substring(0, 2) == "-e")
                {
                    devEdit = bool.Parse(editArg.Substring(2));
                    return;
                }
            }
            catch { }
            devEdit = false;
        }

        public FormMain()
        {
            // Lang 1 forces English and 2 forces Russian; any other value keeps the system UI
            // culture. The culture must be set before InitializeComponent, because ApplyResources
            // reads CurrentUICulture. Changing language later therefore needs a restart (see
            // toolStripMenuItemLang_Click).
            switch (Properties.Settings.Default.Lang)
            {
                case 1:
                    System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("en-EN");
                    break;
                case 2:
                    System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("ru-RU");
                    break;
            }
            // The culture the form was built with is kept, so dialogs and the report date use the
            // same language.
            this.ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            InitializeComponent();

            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.Text += " v"+ver.Major.ToString()+"."+ver.Minor.ToString()+"."+ver.Build+"."+ver.Revision;
            SelLang();
            // The order of these images matters. StartHost gives the host root image index 0
            // ("dev"), and StartRS485 gives a serial-port root index 1 ("serial"). CreateReq sets
            // the "Warning" key on device nodes.
            nodeImages.Images.Add("dev", Properties.Resources.Device16x16);
            nodeImages.Images.Add("serial", Properties.Resources.Serial16x16);
            nodeImages.Images.Add("Connected", Properties.Resources.Connected);
            nodeImages.Images.Add("Warning", Properties.Resources.Warn);
            nodeImages.Images.Add("Disconnected", Properties.Resources.Disconnected);
            treeView1.ImageList = nodeImages;
            ZalveFen.TPv3.Init();
            
            valueStyle = new DataGridViewCellStyle();
            valueStyle.Font = new Font(cellFont, FontStyle.Bold);
            // devParList is the grid's row collection. Row i always mirrors dev.Par[i], and
            // UpdateDevForm and RefreshDevForm rely on that when they index by i.
            devParList = dataGridView1.Rows;
            // The plain Unit header is saved before any sort mark is prefixed. That way the
            // double-click toggle can switch between SORTstr + unitStr and unitStr.
            unitStr = ColumnUnit.HeaderText;
            if (Properties.Settings.Default.Sort)
            {
                ColumnUnit.HeaderText = SORTstr + unitStr;
            }
            info=new AddStringCall(TextToInfoTextBox);
            // The watcher exists only with -lu. It gets no path here and starts with events off.
            // Changed and Created both run fsw_Changed, which loads firmware from a file. Opening
            // the device dialog switches it off again and clears fswPath.
            if (loadFromFile && updateFile)
            {
                fsw = new System.IO.FileSystemWatcher();
                fsw.Changed += new FileSystemEventHandler(this.fsw_Changed);
                fsw.Created += new FileSystemEventHandler(this.fsw_Changed);
                fsw.NotifyFilter = NotifyFilters.LastWrite;
            }

        }

        /// <summary>
        /// The static constructor sets these flags. devEdit enables the F3/F4 shortcuts and
        /// automatic alarm reports. loadFromFile lets loader actions go ahead when the firmware
        /// dialog is cancelled. updateFile adds the file watcher.
        /// </summary>
        public static bool devEdit=false;
        public static bool loadFromFile = false;
        public static bool updateFile = false;

        private ImageList nodeImages = new ImageList();
        /// <summary>
        /// Everything sent to a host goes as a broadcast to UDPport, through each client in
        /// UdpTransmArr, so the host's address need not be known.
        /// </summary>
        IPEndPoint hostEndPoint = new IPEndPoint(IPAddress.Broadcast, UDPport);
        /// <summary>
        /// True while the detail panel holds no device. currHost_NodeRenew uses it to choose a full
        /// FillDevForm over UpdateDevForm.
        /// </summary>
        private bool formEmpty = true;
        /// <summary>
        /// Command buttons are reused across devices; index i holds command i of the shown device
        /// (see Btns).
        /// </summary>
        private List<Button> btnItem = new List<Button>();
        private readonly Font cellFont = new Font("Arial", 12, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
        /// <summary>
        /// Countdown in timer1 ticks. It re-enables the form after SetDataToDev disabled it, if Run
        /// stays off. At the 800 ms serial interval, ten ticks are 8 s.
        /// </summary>
        private int enableForm = 10;
        private bool bRun = true;
        /// <summary>
        /// Setting Run does not start or stop timer1. It only gates what timer1_Tick does, restarts
        /// the running interval so the next tick is a full period away, and swaps the button image
        /// (Stop while running, Start while paused).
        /// </summary>
        private bool Run
        {
            get { return bRun; }
            set
            {
                bRun = value;
                ResetTimerInterval();
                if (bRun)
                {
                    toolStripButtonStart.Image = Properties.Resources.Stop32x32;
                }
                else
                {
                        toolStripButtonStart.Image = Properties.Resources.Start32x32;
                }
            }
        }

        /// <summary>
        /// Passed to Host.CreateAndSendRequest on each host-mode tick.
        /// </summary>
        private int repeatCounter = REPEAT_MAX;

        /// <summary>
        /// Background thread running SerialPortThread; only one is kept. StartRS485 aborts an old
        /// one, and SerialPortThreadClose aborts it and waits for it to end.
        /// </summary>
        private System.Threading.Thread comThread;
        /// <summary>
        /// Per-tick work chosen by the session: SendUdpMsg for a host, SendSerial for serial or raw
        /// mode. It is null with no session, and then timer1_Tick does nothing.
        /// </summary>
        private VoidCallVoid reqCall;
        /// <summary>
        /// Starts sending whatever is in serialTxBuff. In serial mode it is SerialEnableSend, which
        /// wakes the serial thread. In host and raw modes it is SendRawUdpMsg, which hands the
        /// queue to the host.
        /// </summary>
        private VoidCallVoid sendRawDataHandeler;
        /// <summary>
        /// Bold style for the Value column; every other cell uses cellFont.
        /// </summary>
        private readonly DataGridViewCellStyle valueStyle;
        /// <summary>
        /// Filled on the UI thread and drained by the serial thread, each under a lock on the queue.
        /// </summary>
        private Queue<RawMsgToSend> serialTxBuff = new Queue<RawMsgToSend>();
        /// <summary>
        /// Scratch message reused for every incoming frame in FrameReceived. StartRS485 and the raw
        /// branch of StartHostRaw create it; in host mode it is null.
        /// </summary>
        private ZalveFen.TPv3.Msg mf;
        /// <summary>
        /// Directly polled devices, indexed by bus address. It has 16 slots, so addresses 0 to 15.
        /// Slots fill as frames arrive, and SetDataToDev moves an entry when its LAN address
        /// changes.
        /// </summary>
        private DevCtr[] deviceArray;
        private DataGridViewRowCollection devParList;
        private CultureInfo ci;
        /// <summary>
        /// Mark put in front of the Unit header and the report's Calc header while the Sort setting
        /// is on.
        /// </summary>
        private static string SORTstr = "*";
        private readonly string unitStr;
        /// <summary>
        /// Static delegate to TextToInfoTextBox of the form built last.
        /// </summary>
        private static AddStringCall info = null;

        /// <summary>
        /// Firmware images bundled as resources, each paired with a short hardware label.
        /// </summary>
        public static readonly Loader.BtpHeader[] appArray = new Loader.BtpHeader[]
        {
            new Loader.BtpHeader(Properties.Resources.LD2010_0, "PHY DM9161"),
            new Loader.BtpHeader(Properties.Resources.LD2020_0, "PHY KSZ8895"),
            new Loader.BtpHeader(Properties.Resources.HC2041_0, "no LCD"),
            new Loader.BtpHeader(Properties.Resources.MD2011_0, "LCD Ch2x40"),
            new Loader.BtpHeader(Properties.Resources.CP2041_1, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2041_2, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2042_1, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2042_2, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2043_1, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2043_2, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2045_1, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2045_2, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2047_1, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2047_2, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2048_1, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2048_2, "LCD 256x64"),
            new Loader.BtpHeader(Properties.Resources.CP2057_1, "LCD 240x64"),
            new Loader.BtpHeader(Properties.Resources.CP2057_2, "LCD 240x64"),
            new Loader.BtpHeader(Properties.Resources.CP2059_1, "LCD 240x64"),
            new Loader.BtpHeader(Properties.Resources.CP2052_1, "LCD 240x64"),
            new Loader.BtpHeader(Properties.Resources.CP2052_2, "LCD 240x64"),
            new Loader.BtpHeader(Properties.Resources.CP20510_1, "LCD 240x64")
        };

        #region LifeCycle
        //Создание листенера
        public static void InitListener()
        {
            // Blocks the caller until UDPport can be bound, retrying every 100 ms, for example
            // while another process still holds the port. With MulticastLoopback off, the
            // program's own multicast sends are not received back.
            while (UdpListener == null)
            {
                try
                {
                    UdpListener = new UdpClient(UDPport);
                    UdpListener.MulticastLoopback = false;
                    UdpListener.DontFragment = true;
                }
                catch
                {
                    UdpListener = null;
                    System.Threading.Thread.Sleep(100);
                }
            }
            // connState is created once and reused for every BeginReceive. A Parse handler set on
            // it therefore stays in force until someone clears it, as ReceiveUdpMessages does.
            if(connState == null) connState = new FormMain.UdpState(resEp, UdpListener);
            UdpListener.BeginReceive(new AsyncCallback(ReceiveCallback), connState);
        }

        /// <summary>
        /// One listener per process. FormClosing closes it and sets it to null, and the null also
        /// stops ReceiveCallback from starting another receive.
        /// </summary>
        public static UdpClient UdpListener;
        public static void ReceiveCallback(IAsyncResult ar)
        {
            // Runs on a thread-pool thread for each datagram. Only datagrams whose source port
            // equals UDPport are used. With a Parse handler they are handed over on this thread;
            // otherwise they are queued for timerUdpIn_Tick. Any error is swallowed, including
            // EndReceive after the socket closed. The finally block starts the next receive while
            // the listener still exists.
            try
            {
                UdpState us = (UdpState)ar.AsyncState;
                UdpClient u = us.u;

                IPEndPoint e = us.e;
                byte[] receiveBytes = u.EndReceive(ar, ref e);

                if (e.Port == UDPport)
                    if (us.Parse != null)
                    {
                        us.Parse(receiveBytes);
                    }
                    else
                    {
                        // The queue is emptied once it holds more than 500 datagrams, so a backlog
                        // is dropped rather than growing without limit. timerUdpIn_Tick takes
                        // from it under the same lock.
                        lock (udpInQueue)
                        {
                            if (udpInQueue.Count > 500) udpInQueue.Clear();
                            udpInQueue.Enqueue(receiveBytes);
                        }
                    }
            }
            catch { }
            finally
            {
                if (UdpListener != null) UdpListener.BeginReceive(new AsyncCallback(ReceiveCallback), connState);
            }
        }

        /// <summary>
        /// Signature of a direct datagram handler on UdpState; it is called on the receive thread,
        /// not the UI thread.
        /// </summary>
        public delegate void ParseHandeler(byte[] data);
        public static UdpState connState;
        //Класс объекта подключения
        public class UdpState
        {
            /// <summary>
            /// Receive state: e is the endpoint slot for EndReceive, u the listening client, Parse
            /// an optional direct handler, and info a label for the current user ("Main" from
            /// ReceiveUdpMessages).
            /// </summary>
            public IPEndPoint e;
            public UdpClient u;
            public ParseHandeler Parse = null;
            public string info = null;
            public UdpState() { }
            public UdpState(IPEndPoint e, UdpClient u) { this.e = e; this.u = u; }
        }
        /// <summary>
        /// Host of the current network session. It is null in serial mode and after ClearForm, and
        /// many handlers use that null to choose between the host path and the direct-poll path.
        /// </summary>
        private Host currHost=null;
        #endregion

        #region FormInitializationAndClosing

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Aborts the serial thread and waits for it, then closes the shared listener and every
            // transmitter. Any exception is swallowed, so the form still closes.
            try
            {
                SerialPortThreadClose();
                UdpListener.Close();
                UdpListener = null;
                foreach (UdpClient uc in UdpTransmArr)
                {
                    uc.Close();
                }
            }
            catch { }
        }
        private void SelLang()
        {
            // Puts the check image on the menu item matching the saved Lang (0 default, 1 English,
            // 2 Russian) and removes it from the other two.
            switch (Properties.Settings.Default.Lang)
            {
                case 2: toolStripMenuItemDef.Image = toolStripMenuItemEn.Image = null;
                        toolStripMenuItemRu.Image = Properties.Resources.Sel16x16;
                        break;
                case 1: toolStripMenuItemDef.Image = toolStripMenuItemRu.Image = null;
                        toolStripMenuItemEn.Image = Properties.Resources.Sel16x16;
                        break;
                default: toolStripMenuItemDef.Image = Properties.Resources.Sel16x16;
                         toolStripMenuItemRu.Image = toolStripMenuItemEn.Image = null;
                         break;

            }
        }
        #endregion
        
        #region HostReaction
        /// <summary>
        /// Клик по Run
        /// </summary>
        private void toolStripButtonStart_Click(object sender, EventArgs e)
        {
            Run=!Run;
        }

        private void ClearFromSerialThread()
        {
            // Lets the serial thread end the session. Invoke runs ClearForm synchronously on the
            // UI thread, which owns the controls.
            if (this.InvokeRequired)
            {
                VoidCallVoid iac = new VoidCallVoid(ClearFromSerialThread);
                this.Invoke(iac);
            }
            else
            {
                ClearForm();
            }
        }

        /// <summary>
        /// Клик по кнопке реферш
        /// </summary>
        private void toolStripButtonRefresh_Click(object sender, EventArgs e)
        {
            // In raw or serial mode the device list is rebuilt from scratch: nodes and deviceArray
            // are emptied, and the next replies recreate DevCtr entries in FrameReceived. In host
            // mode a nullMsg is sent, Edit stays off until fresh host data arrives, and
            // repeatCounter is refilled.
            if (treeView1.Nodes != null)
            {
                if (currHost != null)
                {
                    if (currHost.RawData != null && currHost.RawData.Enabled && deviceArray!=null)
                    {
                        if (treeView1.Nodes.Count > 0)
                        {
                            // The detail panel is cleared before its node goes away, so it never
                            // shows a device that is no longer in the tree.
                            if (currDev != null) ClearDevForm(currDev);
                            treeView1.Nodes[0].Nodes.Clear(); 
                        }
                        Array.Clear(deviceArray, 0, deviceArray.Length);
                    }
                    else
                    {
                        currHost.msgType = HostMsgID.nullMsg;
                        toolStripButtonEdit.Enabled = false;
                        currHost.SendMsg(HostMsgID.nullMsg);
                        repeatCounter = REPEAT_MAX;
                    }
                }
                else
                {
                    if (deviceArray != null)
                    {
                        if (treeView1.Nodes.Count > 0)
                        {
                            if (currDev != null) ClearDevForm(currDev);
                            treeView1.Nodes[0].Nodes.Clear();
                        }
                        Array.Clear(deviceArray, 0, deviceArray.Length);
                    }
                }
            }
            // Log numbering restarts at 1 together with the cleared text box.
            infoMsgIndex = 0;
            textBoxMsgInfo.Clear();
            // If timer1 is stopped, this flips Run through the Start handler; Run itself does not
            // start the timer.
            if (!timer1.Enabled) toolStripButtonStart_Click(sender, e);
        }

        /// <summary>
        /// Port used both for listening and for broadcasting to the host (see hostEndPoint).
        /// ReceiveCallback drops datagrams from any other source port.
        /// </summary>
        public const int UDPport = 65534;

        private void ResetTimerInterval(int interval)
        {
            // Stopping before setting Interval and starting again makes the new period count from
            // now. When the timer is stopped, only Interval changes and the timer stays off.
            if (timer1.Enabled)
            {
                timer1.Stop();
                timer1.Interval = interval;
                timer1.Start();
            }
            else
            {
                timer1.Interval = interval;
            }

        }
        private void ResetTimerInterval()
        {
            // Stop followed by Start restarts the countdown, so the next tick is a full Interval
            // away. FrameReceived calls this for every accepted frame, and so does the Run setter
            // on each change. This pushes the next poll back while replies keep coming.
            if (timer1.Enabled)
            {
                timer1.Stop();
                timer1.Start();
            }
        }

        /// <summary>
        /// Старт при нажатии на кнопку перехода к форме со списком
        /// </summary>
        private void toolStripButtonDevEx_Click(object sender, EventArgs e)
        {
            // Ends any running session before the device dialog and switches the firmware watcher
            // off while another target is picked. The dialog's currObj decides what follows. A
            // SelObj starts a host session, a LdrObj starts firmware loading, and a string is a
            // serial port name for StartRS485.
            ClearForm();
            textBoxMsgInfo.Clear();
            FormDevices ff = new FormDevices(ci, false);
            if(fsw!=null)
            {
                fsw.EnableRaisingEvents = false;
                fswPath = "";
            }
                if (ff.ShowDialog() == DialogResult.OK && ff.currObj != null)
            {
                if (ff.currObj.GetType() == typeof(FormDevices.SelObj))
                {
                    StartHost((FormDevices.SelObj)ff.currObj);
                }
                else if (ff.currObj.GetType() == typeof(FormDevices.LdrObj))
                {
                    FormDevices.LdrObj ldrObj = (FormDevices.LdrObj)ff.currObj;
                    FormFirmware ffr = new FormFirmware(ldrObj.ldr.Info);
                    ffr.ShowDialog();
                    // Images picked in FormFirmware go to LoadApp. If that dialog is cancelled but
                    // -l was given, LoadApp gets a null queue instead.
                    if (ffr.DialogResult == DialogResult.OK)
                    {
                        if (LoadApp(ci, ldrObj, ffr.Ats))
                        {
                            MessageBox.Show(ResourceStrings.LdrWriteComlStr, ResourceStrings.InfoStr, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(ResourceStrings.LdrWriteErrStr, ResourceStrings.ErrStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else if (loadFromFile)
                    {
                        if (LoadApp(ci, ldrObj, null))
                        {
                            MessageBox.Show(ResourceStrings.LdrWriteComlStr, ResourceStrings.InfoStr, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(ResourceStrings.LdrWriteErrStr, ResourceStrings.ErrStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                else if (ff.currObj.GetType() == typeof(string))
                {
                    StartRS485((string)ff.currObj);
                }
            }
        }

        private void ClearForm()
        {
            // Returns the form to the no-session state: polling off, serial thread gone, host
            // events unhooked, and tree, panels and raw-mode mark cleared. The serial thread
            // reaches it through ClearFromSerialThread. UdpTransmArr and the listener are left as
            // they are.
            Run=false;
            SerialPortThreadClose();
            if (currHost != null)
            {
                // Removing handlers with new delegates works because delegates compare by target
                // and method. Without it, a later StartHost on the same Host would receive each
                // event twice.
                currHost.EndParseData -= new Host.EndParseDataHandler(currHost_EndParseData);
                currHost.SendData -= new Host.SendDataHandler(currHost_SendData);
                currHost.NodeCreated -= new EventHandler(currHost_NodeCreated);
                currHost.NodeRenew -= new EventHandler(currHost_NodeRenew);
                currHost.ParseError -= new ZalveFen.TPv3.Device.ParseErrorEventHandler(currHost_ParseError);
                currHost.GetHis -= new EventHandler(currHost_GetHis);
                currHost.his.Clear();
            }
            currHost = null;
            // Set to 0 rather than REPEAT_MAX; StartHost and the refresh button set it again.
            repeatCounter = 0;
            treeView1.Nodes.Clear();
            panelHistory.Visible = panelHost.Visible = buttonUpdate.Visible = false;
            toolStripButtonEdit.Enabled = false;
            if(currDev!=null)ClearDevForm(currDev);
            // Dropping mf, deviceArray and both handlers makes timer1_Tick do nothing until a new
            // session sets them.
            mf = null;
            deviceArray = null;
            reqCall = null;
            sendRawDataHandeler = null;
            infoMsgIndex = 0;
            rawModeToolStripMenuItem.Image = null;
        }

        /// <summary>
        /// Код запуска при подключении к хосту
        /// </summary>
        private void StartHost(object o)
        {
            // Handlers are attached before the first getData request, so its reply is already
            // handled. The root node uses image 0 and shows the host's configured name.
            TreeNode node = new TreeNode();
            treeView1.Nodes.Add(node);
            panelHistory.Visible = true;
            reqCall = SendUdpMsg;
            sendRawDataHandeler = SendRawUdpMsg;
            node.ImageIndex = node.SelectedImageIndex = 0;
            FormDevices.SelObj so = (FormDevices.SelObj)o;
            currHost = so.host;
            buttonUpdate.Visible = currHost.UpdateAvailable;
            // The UDP clients found by the device dialog become the transmitters for
            // SendDataToHost.
            UdpTransmArr = so.ucl.ToArray();
            currHost.EndParseData += new Host.EndParseDataHandler(currHost_EndParseData);
            currHost.SendData += new Host.SendDataHandler(currHost_SendData);
            currHost.NodeCreated+=new EventHandler(currHost_NodeCreated);
            currHost.NodeRenew += new EventHandler(currHost_NodeRenew);
            currHost.ParseError += new ZalveFen.TPv3.Device.ParseErrorEventHandler(currHost_ParseError);
            currHost.GetHis += new EventHandler(currHost_GetHis);
            panelHost.Visible = true;
            node.Text = currHost.hostCfg.name.Data;
            treeView1.SelectedNode = node;
            repeatCounter = REPEAT_MAX;
            // Routes the shared listener into udpInQueue and starts timerUdpIn, so host replies
            // reach currHost.ParseData on the UI thread.
            ReceiveUdpMessages();
            currHost.msgType = HostMsgID.getData;
            currHost.SendMsg(currHost.msgType);

            // Host polling runs every 1.5 s through SendUdpMsg.
            timer1.Interval = 1500;
            Run = true;
            timer1.Start();
        }

        private void StartHostRaw()
        {
            // Called right after the raw flag was flipped. Polling stops, anything still in
            // serialTxBuff is sent, and after 500 ms the device list, the current device and the
            // log numbering are reset. In raw mode the devices behind the host are polled with the
            // serial request logic, while frames travel through the host's redirect.
            if (currHost != null)
            {
                timer1.Stop();
                SendRawUdpMsg();
                currHost.his.Clear();
                System.Threading.Thread.Sleep(500);
                repeatCounter = 0;
                treeView1.Nodes[0].Nodes.Clear();
                if (currDev != null) ClearDevForm(currDev);
                currDev = null;
                infoMsgIndex = 0;

                if (currHost.RawData.Enabled)
                {
                    currHost.ReceiveRawData += new Host.SendDataHandler(currHost_ReceiveRawData);
                    treeView1.Nodes[0].Text += " - Raw";
                    panelHistory.Visible = panelHost.Visible = buttonUpdate.Visible = false;
                    toolStripButtonEdit.Enabled = false;
                    mf = new ZalveFen.TPv3.Msg();
                    // 16 slots, as in serial mode; devices are created as their frames arrive.
                    deviceArray = new DevCtr[16];
                    reqCall = SendSerial;
                    sendRawDataHandeler = SendRawUdpMsg;
                    timer1.Interval = 1000;
                    Run = true;
                }
                else
                {
                    // Leaving raw mode. The host and its transmitters are copied into a SelObj
                    // before ClearForm nulls currHost, and StartHost then starts a normal session
                    // with them. ClearForm does not unhook ReceiveRawData, so that is done here.
                    currHost.ReceiveRawData -= new Host.SendDataHandler(currHost_ReceiveRawData);
                    FormDevices.SelObj o = new FormDevices.SelObj();
                    o.host = currHost;
                    o.ucl = new List<UdpClient>(UdpTransmArr);
                    ClearForm();
                    StartHost(o);
                }
                timer1.Start();
            }
        }

        private void Btns(ZalveFen.TPv3.Device dev, bool visible)
        {
            // Shows one button per command of dev when visible is true. Buttons are reused by
            // index. When the count differs, all are hidden first, the first CmdCount are
            // relabelled and missing ones created, so surplus buttons stay hidden. A command with
            // an empty name gets a hidden button. TabIndex stores the command number, which
            // btn_Click reads.
            if (dev.CmdCount > 0)
            {
                if (visible)
                {
                    if (btnItem.Count != dev.CmdCount)
                    {
                        for (int i = 0; i < btnItem.Count; i++)
                            btnItem[i].Visible = false;
                        for (int i = 0; i < dev.CmdCount; i++)
                        {
                            if (i < btnItem.Count)
                            {
                                btnItem[i].Text = dev.Cmd[i];
                                btnItem[i].TabIndex = dev.CmdNr[i];
                                btnItem[i].Visible = dev.Cmd[i].Length > 0;
                                btnItem[i].Refresh();
                            }
                            else
                            {
                                Button b = CreateBtn(i, dev.Cmd[i], dev.CmdNr[i]);
                                b.Visible = dev.Cmd[i].Length > 0;
                                btnItem.Add(b);
                                panelBtn.Controls.Add(b);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < btnItem.Count; i++)
                        {
                            btnItem[i].Text = dev.Cmd[i];
                            btnItem[i].TabIndex = dev.CmdNr[i];
                            btnItem[i].Visible = dev.Cmd[i].Length > 0;
                            btnItem[i].Refresh();
                        }
                    }
                    panelBtn.Visible = true;
                }
                else
                    panelBtn.Visible = false;
            }
            else
                panelBtn.Visible = false;
        }

        private Button CreateBtn(int index, string name, byte cmd)
        {
            // Buttons sit in one row, 85 px wide with 3 px on each side: left = index * 91 + 3.
            // For example, index 2 is placed at x = 185, y = 8.
            const int lMargin = 3;
            const int tMargin = 8;
            const int bWidth = 85;
            const int bHeight = 23;
            Button button = new Button();
            button.Location = new System.Drawing.Point(index * (bWidth+lMargin*2)+lMargin, tMargin);
            button.Name = "btn"+index.ToString();
            button.Size = new System.Drawing.Size(bWidth, bHeight);
            button.TabIndex = cmd;
            button.Text = name;
            button.UseVisualStyleBackColor = true;
            button.Click += new EventHandler(btn_Click);
            return button;
        }
        
        private void btn_Click(object sender, EventArgs e)
        {
            // Polling pauses while the command is queued or sent. Without a host, or in raw mode,
            // the command frame and a ClearLine frame are queued under the queue's lock and sent
            // at once. panelBtn then stays disabled until UpdateDevForm sees the device's
            // response. In host mode the host is asked to forward the command to the device's
            // index.
            Button btn = (Button)sender;
            if (currDev != null)
            {
                bool bRun2 = Run;
                Run=false;
                if (currHost == null || currHost.RawData != null && currHost.RawData.Enabled)
                {
                    if (serialTxBuff == null) serialTxBuff = new Queue<FormMain.RawMsgToSend>();
                    RawMsgToSend r = new RawMsgToSend();
                    string s;
                    r.rawData = ZalveFen.TPv3.Msg.Command(currDev.Lan, Convert.ToByte(btn.TabIndex), out s);
                    r.textMsg = s;
                    lock (serialTxBuff) serialTxBuff.Enqueue(r);
                    r = new RawMsgToSend();
                    r.rawData = ZalveFen.TPv3.Msg.ClearLine(out s);
                    r.textMsg = s;
                    lock (serialTxBuff) serialTxBuff.Enqueue(r);
                    panelBtn.Enabled = false;
                    if (sendRawDataHandeler != null) sendRawDataHandeler();
                }
                else
                {
                    currHost.SendMsg(currDev.index, Convert.ToByte(btn.TabIndex));
                }
                Run=bRun2;
            }
        }

        private void buttonHisRead_Click(object sender, EventArgs e)
        {
            // The local history is emptied first, so the reply fills it from scratch;
            // currHost_GetHis then shows it.
            if (currHost != null)
            {
                bool bRun2=Run;
                Run = false;
                currHost.his.Clear();
                currHost.SendMsg(HostMsgID.getHis);
                Run = bRun2;
            }
        }

        private void buttonHisClear_Click(object sender, EventArgs e)
        {
            // Clears the local copy and the text box at once and asks the host to clear its own
            // history.
            if (currHost != null)
            {
                bool bRun2 = Run;
                Run=false;
                currHost.his.Clear();
                textBoxHistory.Clear();
                currHost.SendMsg(HostMsgID.clrHis);
                Run = bRun2;
            }
        }

        private void buttonClrAl_Click(object sender, EventArgs e)
        {
            // Asks the host to clear its alarms; nothing local changes until the next data
            // arrives.
            if (currHost != null)
            {
                currHost.SendMsg(HostMsgID.clrAl);
            }
        }

        #endregion

        #region RS485Reaction
        private void StartRS485(string portName)
        {
            // Starts a direct serial session. The root gets image 1 and the port name. Requests
            // come from SendSerial, and SerialEnableSend wakes the serial thread to write them. An
            // old serial thread is aborted before the new one opens the port. timer1 is not
            // started here: SerialPortThread starts it through StartFromSerialThread once the port
            // is open, so the Start image shows until then.
            TreeNode node = new TreeNode();
            treeView1.Nodes.Add(node);
            reqCall = this.SendSerial;
            sendRawDataHandeler = SerialEnableSend;
            node.ImageIndex=node.SelectedImageIndex = 1;
            node.Text = portName;
            treeView1.SelectedNode = node;
            mf = new ZalveFen.TPv3.Msg();
            deviceArray = new DevCtr[16];
            if (comThread != null && comThread.IsAlive) comThread.Abort();
            comThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SerialPortThread));
            comThread.Start(portName);
            toolStripButtonStart.Image = Properties.Resources.Start32x32;
            timer1.Interval = 800;
        }

        private void StartFromSerialThread()
        {
            // Called from the serial thread through Invoke. On the UI thread it turns polling on
            // and starts timer1 at the 800 ms set by StartRS485.
            if (this.InvokeRequired)
            {
                VoidCallVoid iac = new VoidCallVoid(StartFromSerialThread);
                this.Invoke(iac);
            }
            else
            {
                Run = true;
                timer1.Start();
            }
        }

        private void SerialPortThreadClose()
        {
            // Abort(true) passes true as the exception state, which tells SerialPortThread's catch
            // to close and dispose the port. Join waits until that has happened.
            if(comThread!=null)
            {
                if(comThread.IsAlive)
                {
                    comThread.Abort(true);
                    comThread.Join();
                }
                comThread = null;
            }
        }

        private void SerialPortThread(object portStr)
        {
            // A port left open by an earlier thread, one aborted without the true state, is closed
            // first.
            if (serialPort1.IsOpen) { serialPort1.Close(); serialPort1.Dispose(); }
            serialPort1.PortName = (string)portStr;
            // Open failures go to the log. The thread then falls through, clears the host info box
            // and ends the session.
            try
            {
                serialPort1.Open();
                // RTS stays raised while idle and is lowered only around writes.
                serialPort1.RtsEnable = true;
                StartFromSerialThread();
            }
            catch (Exception e) 
            {
                OnPortError(e.Message);
            }
            if (serialPort1.IsOpen)
            {
                // Shows two lines in the host info box, each after its localized label: the port
                // name on the first and the baud rate, 57600, on the second.
                OnPortTryOpen(string.Format("{2:G} {0:G}\r\n{3:G} {1:D}", serialPort1.PortName, serialPort1.BaudRate, ResourceStrings.PortNameStr, ResourceStrings.BaudRateStr));
                int i;
                List<byte> buffer = new List<byte>();
                try
                {
                    // Each pass, about every 100 ms, first sends if asked and then reads. The loop
                    // ends only by abort.
                    while (true)
                    {
                        if (serialSend)
                        {
                            // RTS is lowered 5 ms before the first write and raised 5 ms after the
                            // last one, around the whole batch rather than each frame.
                            serialPort1.RtsEnable = false;
                            System.Threading.Thread.Sleep(5);
                            if (serialTxBuff != null)
                            {
                                while (serialTxBuff.Count > 0)
                                {
                                    // While serialSendPause is set, each frame waits 200 ms before
                                    // it is written.
                                    if (serialSendPause) System.Threading.Thread.Sleep(200);
                                    RawMsgToSend rm;
                                    // The count is checked again under the lock, because
                                    // SetDataToDev on the UI thread can clear the queue between
                                    // the loop test and here.
                                    lock (serialTxBuff) rm = serialTxBuff.Count > 0 ? serialTxBuff.Dequeue() : null;
                                    if (rm == null) break;
                                    TextToInfoTextBox("out - "+rm.textMsg, true);
                                    serialPort1.Write(rm.rawData.ToArray(), 0, rm.rawData.Count);
                                }
                            }
                            System.Threading.Thread.Sleep(5);
                            serialPort1.RtsEnable = true;
                            // Reset only once the whole queue has gone out, so frames queued while
                            // the last one was written go out on the next pass. SerialEnableSend
                            // sets it again for the next batch.
                            lock (serialTxBuff) serialSend = serialTxBuff.Count > 0;
                        }
                        // Bytes are collected across passes until a 255 ends a frame, which is
                        // then parsed and logged as a numbered "in  - " line. Bytes after the last
                        // 255 stay in buffer for the next pass.
                        if (serialPort1.BytesToRead > 0)
                        {
                            while (serialPort1.BytesToRead > 0)
                            {
                                i = serialPort1.ReadByte();
                                if (i >= 0)
                                {
                                    buffer.Add(Convert.ToByte(i));
                                    if (i == 255)
                                    {
                                        OnReceiveMessage(buffer,"in  - ");
                                        buffer.Clear();
                                    }
                                }
                            }
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                }
                catch (System.Threading.ThreadAbortException e)
                {
                    // Only an abort carrying true, from SerialPortThreadClose, closes the port
                    // here. StartRS485 aborts without a state and leaves the closing to the next
                    // thread's first line.
                    if (e.ExceptionState != null && typeof(bool) == e.ExceptionState.GetType())
                    {
                        if ((bool)e.ExceptionState) { serialPort1.Close(); serialPort1.Dispose(); }
                    }

                    return;
                }
            }
            // Reached only when Open failed: the host info box is emptied and the session cleared
            // on the UI thread.
            OnPortTryOpen(null);
            ClearFromSerialThread();
        }

        private void SerialEnableSend()
        {
            // In serial mode this is the send handler: the flag makes the serial thread write the
            // queue on its next pass.
            serialSend = true;
        }

        /// <summary>
        /// Set on the UI thread by SerialEnableSend and cleared by the serial thread once the queue
        /// is empty.
        /// </summary>
        private bool serialSend = false;

        private void OnPortTryOpen(string msg)
        {
            // Splits the message on CRLF into host-info lines and drops empty ones. A null or
            // empty message clears the box to one empty line.
            if (msg != null && msg.Length > 0)
            {
                string[] strings = msg.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                BoxHostInfoSetLines(strings);
            }
            else
            {
                BoxHostInfoSetLines(new string[] {""});
            }
        }

        private void OnPortError(string msg)
        {
            TextToInfoTextBox(msg, false);
        }


        private void OnBoundError(List<byte> data)
        {
            // Each rejection is logged unnumbered, followed by the whole raw frame as text.
            TextToInfoTextBox("Bounds error " + ZalveFen.TPv3.BytesToStr(data.ToArray()), false);
        }

        private void OnMessageLengthError(List<byte> data)
        {
            TextToInfoTextBox("Length error " + ZalveFen.TPv3.BytesToStr(data.ToArray()), false);
        }

        private void OnMessageContentError(List<byte> data)
        {
            TextToInfoTextBox("Content error " + ZalveFen.TPv3.BytesToStr(data.ToArray()),false);
        }

        private void OnReceiveMessage(List<byte> data, string txtMsg)
        {
            // Serial frames are logged as numbered entries.
            MessageReceived(data, txtMsg, true);
        }

        /// <summary>
        /// Running number of log entries; only calls with increment true advance it.
        /// </summary>
        private uint infoMsgIndex = 0;
        private void MessageRawReceived(byte[] data, string txtMsg)
        {
            // One raw datagram may carry several frames. The whole datagram gets one numbered log
            // line, and each frame, cut after every 255, is parsed and logged indented without a
            // number. Example: 10 bytes with 255 at indexes 4 and 9 give frames 0–4 and 5–9, and n
            // ends at 10, so no tail is left. Bytes after the last 255 are passed on as a frame of
            // their own and rejected by MessageReceived's checks.
            TextToInfoTextBox(txtMsg, true);
            int n=0;
            for (int i=0; i < data.Length;i++)
            {
                if(data[i]==255)
                {
                    MessageReceived(new List<byte>(ZalveFen.TPv3.GetSubArray(data, n, i+1-n)), "\t\t", false);
                    n = i + 1;
                }
            }
            if(n!=data.Length) MessageReceived(new List<byte>(ZalveFen.TPv3.GetSubArray(data, n)), "\t\t", false);
        }
        private void MessageReceived(List<byte> data, string txtMsg, bool increment)
        {
            // A frame is accepted only with 8 to 100 bytes, 254 first and 255 last. Each rejection
            // logs its own error line and stops. An accepted frame is unstuffed, decoded and
            // logged with the decoder's text.
            if (data.Count < 8 || data.Count > 100) { OnMessageLengthError(data); return; };
            if (data[0] != 254 || data[data.Count - 1] != 255) { OnBoundError(data); return; };
            byte[] u = Unstuff(data);
            if (u == null) { OnMessageContentError(data); return; };
            TextToInfoTextBox(txtMsg + FrameReceived(u), increment);
        }


        private byte[] Unstuff(List<byte> data)
        {
            // Strips the 254 and 255 bounds and undoes escaping. A 253 marks an escape and the
            // next byte is added to it, so 253, 0 gives 253 and 253, 1 gives 254. Any byte above
            // 253 between the bounds makes the frame invalid and returns null. A 253 as the last
            // inner byte adds nothing.
            List<byte> res = new List<byte>();
            byte hiByte = 0;
            bool hiFlag = false;
            for (int i = 1; i < data.Count - 1; i++)
            {
                if (data[i] > 253) return null;
                if (data[i] == 253)
                {
                    hiByte = 253;
                    hiFlag = true;
                }
                else
                {
                    if (hiFlag)
                    {
                        hiByte += data[i];
                        res.Add(hiByte);
                        hiFlag = false;
                    }
                    else
                        res.Add(data[i]);
                }
            }
            return res.ToArray();
        }

        private delegate string FrameReceivedCall(byte[] data);

        private string FrameReceived(byte[] frame)
        {
            // Must run on the UI thread because it adds tree nodes, so calls from the serial
            // thread go through Invoke. The string Invoke returns is not used; the caller instead
            // returns mf.ToString() after the frame was decoded on the UI thread.
            if (treeView1.InvokeRequired)
            {
                FrameReceivedCall frd = FrameReceived;
                treeView1.Invoke(frd, new object[] { frame });
                
            }
            else
            {
                // DataToMsg decodes into the reused mf. A frame it rejects is not parsed but is
                // still logged through mf.ToString().
                if (mf.DataToMsg(frame))
                {
                    byte addr = mf.AddrFrom;
                    try
                    {
                        #region Создание девайс если его нет в списке

                        // The sender's address picks the slot. An unseen address creates a DevCtr,
                        // hooks its renew event to the handler the host path uses, and adds it
                        // under the root. An address of 16 or more throws inside the try, and the
                        // frame is dropped without a message.
                        if (deviceArray[addr] == null)
                        {
                            deviceArray[addr] = new DevCtr(addr);
                            deviceArray[addr].DataRenew += new EventHandler(currHost_NodeRenew);
                            deviceArray[addr].ParseError += new ZalveFen.TPv3.Device.ParseErrorEventHandler(dev_ParseError);
                            if (treeView1.Nodes[0] != null)
                            {
                                treeView1.Nodes[0].Nodes.Add(deviceArray[addr]);
                                treeView1.Nodes[0].ExpandAll();
                            }
                        }

                        #endregion
                        #region Разбор
                        // A frame the device accepts pushes the next poll back by a full interval.
                        if (deviceArray[addr].ParseMsg(mf.Ver, mf.DevData, new object[] { mf.Id })) ResetTimerInterval();
                        #endregion
                    }catch{}
                }
            }
            return mf.ToString();
        }

        private void dev_ParseError(object sender, ZalveFen.TPv3.Device.ErrorEventArgs e)
        {
        }
        /// <summary>
        /// Writes the edits in dev to the device shown (currDev) as queued frames, one per
        /// difference. Polling pauses, the form is disabled and pending requests are discarded.
        /// Returns true when something was queued. serialSendPause then slows sending, enableForm =
        /// 10 lets timer1 re-enable the form, and SendSerial redraws the panel once the queue has
        /// gone out.
        /// </summary>
        private bool SetDataToDev(ZalveFen.TPv3.Device dev)
        {
            string s;
            bool result = false;
            bool bRun2 = Run;
            Run=false;
            this.Enabled = false;
            if (serialTxBuff == null) serialTxBuff = new Queue<RawMsgToSend>();
            serialTxBuff.Clear();

            // The LAN change goes first, and currDev.Lan is updated at once, so every later frame
            // in this batch goes to the new address. The deviceArray entry moves too, so replies
            // from the new address find the same device. The change is refused when another device
            // already holds the target address.
            if (dev.Lan != currDev.Lan)
            {
                if (deviceArray[dev.Lan] == null)
                {
                    serialTxBuff.Enqueue(new RawMsgToSend {rawData= ZalveFen.TPv3.Msg.SetLAN(currDev.Lan, dev.Lan, out s),textMsg=s});
                    deviceArray[dev.Lan] = deviceArray[currDev.Lan];
                    deviceArray[currDev.Lan] = null;
                    currDev.Lan = dev.Lan;
                }
                else
                {
                    TextToInfoTextBox("Set lan error!!!", false);
                }
            }
            if (dev.Name != currDev.Name)
            {
                serialTxBuff.Enqueue(new RawMsgToSend
                {
                    rawData = ZalveFen.TPv3.Msg.SetData(
                        currDev.Lan,
                        ZalveFen.TPv3.Msg.Data_ID.NameID(),
                        dev.NameBytes, out s
                    ),
                    textMsg = s
                });
            }
            if (dev.SerialNr != currDev.SerialNr)
                serialTxBuff.Enqueue(new RawMsgToSend
                {
                    rawData = ZalveFen.TPv3.Msg.SetData(
                        currDev.Lan,
                        ZalveFen.TPv3.Msg.Data_ID.SerialID(),
                        dev.SerialBytes, out s
                    ),
                    textMsg = s
                });
            // Parameters are compared index by index, and only changed ones are sent, each under a
            // Data id built from the parameter's Index.
            if (dev.Par != null && currDev.Par != null)
                for (byte i = 0; i < dev.Par.Length; i++)
                {
                    if (!dev.Par[i].Compare(currDev.Par[i]))
                        serialTxBuff.Enqueue(new RawMsgToSend
                        {
                            rawData = ZalveFen.TPv3.Msg.SetData(
                                currDev.Lan,
                                new ZalveFen.TPv3.Msg.Data_ID((byte)ZalveFen.TPv3.Message_ID.Data, dev.Par[i].Index),
                                dev.Par[i].ParBytes,out s
                            ),
                            textMsg=s
                        });
                }
            // A ClearLine frame ends the batch, as it ends every polling round.
            if (serialTxBuff.Count > 0)
            {
                serialTxBuff.Enqueue(new RawMsgToSend
                {
                    rawData = ZalveFen.TPv3.Msg.ClearLine(out s),
                    textMsg=s
                });
                serialSendPause = result = true;

                if (sendRawDataHandeler != null) sendRawDataHandeler();
            }
            Run = bRun2;
            // With nothing queued, the form is re-enabled at once.
            if (!result)
                this.Enabled = true;
            else
                this.enableForm = 10;
            return result;
        }
        /// <summary>
        /// True from SetDataToDev until SendSerial's next round. It spaces serial frames 200 ms
        /// apart and asks the raw sender for a 400 ms gap.
        /// </summary>
        private bool serialSendPause = false;
        private void CreateReq()
        {
            // Builds one polling round into serialTxBuff while the caller holds its lock. First
            // each device's task advances from the reply flags gathered since the last round, but
            // only if its ClearLine flag is set. Then either one request per device or one request
            // to address 0 is queued, followed by ClearLine. Finally every ClearLine flag is
            // reset.
            bool bRun2 = Run;
            Run = false;
            string s;
            int tasks = 0;
            for (int i = 0; i < deviceArray.Length; i++)
            {
                if (deviceArray[i] != null)
                {
                    // lifeTime counts polling rounds without progress and is set back to
                    // MAX_LIFE_TIME whenever a reply moves the task on. A device that stops
                    // answering goes 3, then 2 with the warning icon, then 1 with the warning
                    // icon, then 0, where it is reset.
                    if (deviceArray[i].lifeTime > 0) deviceArray[i].lifeTime--;
                    // Transitions: None goes to GetAllData on a Response, otherwise to Scan. Scan
                    // waits for a Response. GetAllData and Command go to GetValues when Response
                    // and Data both arrived, otherwise back to Scan. GetValues stays while values
                    // keep arriving, otherwise goes to Scan. Each step that shows progress refills
                    // lifeTime.
                    if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.ClearLine])
                    {
                        switch (deviceArray[i].Task)
                        {
                            case DevCtr.E_Task.T_None:
                                if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.Response])
                                {
                                    deviceArray[i].Task = DevCtr.E_Task.T_GetAllData;
                                    deviceArray[i].lifeTime = DevCtr.MAX_LIFE_TIME;
                                }
                                else
                                {
                                    if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.VarValues] || deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.VarData])
                                        deviceArray[i].lifeTime = DevCtr.MAX_LIFE_TIME;
                                    deviceArray[i].Task = DevCtr.E_Task.T_Scan;
                                }
                                break;
                            case DevCtr.E_Task.T_Scan:
                                if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.Response])
                                {
                                    deviceArray[i].Task = DevCtr.E_Task.T_GetAllData;
                                    deviceArray[i].lifeTime = DevCtr.MAX_LIFE_TIME;
                                }
                                break;
                            case DevCtr.E_Task.T_GetValues:
                                if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.Response] && deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.Data])
                                {
                                    if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.VarValues] || deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.VarData])
                                    {
                                        // Staying in T_GetValues still goes through the setter,
                                        // which clears the value flags, so the next round needs
                                        // fresh values.
                                        deviceArray[i].Task = DevCtr.E_Task.T_GetValues;
                                        deviceArray[i].lifeTime = DevCtr.MAX_LIFE_TIME;
                                    }
                                    else
                                    {
                                        deviceArray[i].Task = DevCtr.E_Task.T_Scan;
                                    }
                                }
                                else
                                {
                                    deviceArray[i].Task = DevCtr.E_Task.T_Scan;
                                }
                                break;
                            case DevCtr.E_Task.T_GetAllData:
                                if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.Response] && deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.Data])
                                {
                                    deviceArray[i].Task = DevCtr.E_Task.T_GetValues;
                                    deviceArray[i].lifeTime = DevCtr.MAX_LIFE_TIME;
                                }
                                else
                                {
                                    deviceArray[i].Task = DevCtr.E_Task.T_Scan;
                                }
                                break;
                            case DevCtr.E_Task.T_Command:
                                if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.Response] && deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.Data])
                                {
                                    deviceArray[i].Task = DevCtr.E_Task.T_GetValues;
                                    deviceArray[i].lifeTime = DevCtr.MAX_LIFE_TIME;
                                }
                                else
                                {
                                    deviceArray[i].Task = DevCtr.E_Task.T_Scan;
                                }
                                break;
                        }
                    }
                    if (deviceArray[i].lifeTime > 0)
                    {
                        // MAX_LIFE_TIME means progress was made this round, so the warning icon
                        // appears only on devices that have missed at least one round.
                        if (deviceArray[i].lifeTime != DevCtr.MAX_LIFE_TIME)
                        {
                            deviceArray[i].SelectedImageKey = deviceArray[i].ImageKey = "Warning";
                            currHost_NodeRenew(deviceArray[i], EventArgs.Empty);
                        }
                        // Each live device sets the bit of its task number.
                        tasks |= 1 << (byte)deviceArray[i].Task;
                    }
                    else
                        if (deviceArray[i].Type.value != 0)
                        {
                            // A device with no life left and a Type value other than 0 returns to
                            // T_None and is redrawn. A device with Type 0 is left as it is.
                            // Neither adds a bit to tasks.
                            deviceArray[i].Reset();
                            currHost_NodeRenew(deviceArray[i], EventArgs.Empty);
                        }
                }
            }
            // tasks & (tasks - 1) is non-zero only when two or more bits are set, that is, when
            // live devices are in different tasks. For example, Scan (value 2) and GetValues
            // (value 8) give 10 & 9 = 8. Then each device with its ClearLine flag set gets its own
            // request.
            if ((tasks & (tasks - 1)) != 0)
            {
                for (int i = 0; i < deviceArray.Length; i++)
                {
                    if (deviceArray[i] != null)
                    {
                        if (deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.ClearLine])
                        {
                            switch (deviceArray[i].Task)
                            {
                                case DevCtr.E_Task.T_Scan:
                                    serialTxBuff.Enqueue(new RawMsgToSend
                                    {
                                        rawData = ZalveFen.TPv3.Msg.Scan(deviceArray[i].Lan, out s),
                                        textMsg = s
                                    });
                                    break;
                                case DevCtr.E_Task.T_GetAllData:
                                    serialTxBuff.Enqueue(new RawMsgToSend
                                    {
                                        rawData = ZalveFen.TPv3.Msg.Data(deviceArray[i].Lan, new ZalveFen.TPv3.Msg.Data_ID(), out s),
                                        textMsg = s
                                    });
                                    break;
                                case DevCtr.E_Task.T_GetValues:
                                    serialTxBuff.Enqueue(new RawMsgToSend
                                    {
                                        rawData = ZalveFen.TPv3.Msg.VarValues(deviceArray[i].Lan, out s),
                                        textMsg = s
                                    });
                                    break;
                                case DevCtr.E_Task.T_Command:
                                    serialTxBuff.Enqueue(new RawMsgToSend
                                    {
                                        rawData = ZalveFen.TPv3.Msg.Command(deviceArray[i].Lan, deviceArray[i].cmd, out s),
                                        textMsg = s
                                    });
                                    break;
                                // T_None, T_SetData and T_SetLAN queue nothing here.
                                default:
                                    s = "Request error " + i.ToString();
                                    break;
                            }
                        }
                    }
                }
            }
            else
            {
                // With zero or one bit set, one request to address 0 covers the whole bus, and the
                // loop finds the bit index. With tasks = 0 the first shift already gives 0, so
                // req stays 0 and a Scan is sent.
                byte req = 0;
                // Example: only GetValues is live, so tasks = 8. Shifts give 4, 2 and 1 while req
                // climbs to 3, and the fourth shift gives 0 with req = 3, so VarValues(0) is
                // queued. tasks = 2 (Scan) ends at req = 1.
                do
                {
                    tasks >>= 1;
                    if (tasks == 0)
                    {
                        switch ((DevCtr.E_Task)req)
                        {
                            case DevCtr.E_Task.T_None:
                            case DevCtr.E_Task.T_Scan:
                                serialTxBuff.Enqueue(new RawMsgToSend
                                {
                                    rawData = ZalveFen.TPv3.Msg.Scan(0, out s),
                                    textMsg = s
                                });
                                break;
                            case DevCtr.E_Task.T_GetAllData:
                                serialTxBuff.Enqueue(new RawMsgToSend
                                {
                                    rawData = ZalveFen.TPv3.Msg.Data(0, new ZalveFen.TPv3.Msg.Data_ID(), out s),
                                    textMsg = s
                                });
                                break;
                            case DevCtr.E_Task.T_GetValues:
                                serialTxBuff.Enqueue(new RawMsgToSend
                                {
                                    rawData = ZalveFen.TPv3.Msg.VarValues(0, out s),
                                    textMsg = s
                                });
                                break;
                            case DevCtr.E_Task.T_Command:
                                serialTxBuff.Enqueue(new RawMsgToSend
                                {
                                    rawData = ZalveFen.TPv3.Msg.Command(0, deviceArray[req].cmd, out s),
                                    textMsg = s
                                });
                                break;
                            default:
                                // T_SetData and T_SetLAN end here and only log an error.
                                TextToInfoTextBox("Request error " + req.ToString(), false);
                                break;
                        }
                        break;
                    }
                    req++;
                } while (true);
            }
            serialTxBuff.Enqueue(new RawMsgToSend
            {
                rawData = ZalveFen.TPv3.Msg.ClearLine(out s),
                textMsg = s
            });

            
            // Reset after queuing, so the next round advances a device only after its flag has
            // been set again.
            for (int i = 0; i < deviceArray.Length; i++)
            {
                if (deviceArray[i] != null)
                    deviceArray[i].msgCode[ZalveFen.TPv3.Message_ID.ClearLine] = false;
            }
            Run = bRun2;
        }

        private void SendSerial()
        {
            // timer1's work in serial and raw modes. Nothing is built while frames are still
            // queued, so rounds never overlap. The first round after a settings write redraws the
            // detail panel from currDev and lifts serialSendPause. CreateReq runs under the
            // queue's lock, and then the mode's sender is triggered.
            if (serialTxBuff == null) serialTxBuff = new Queue<RawMsgToSend>();
            if (serialTxBuff.Count > 0) return;
            if (serialSendPause)
            {
                RefreshDevForm(currDev);
                serialSendPause = false;
            }
            lock (serialTxBuff) CreateReq();
            if (sendRawDataHandeler != null) sendRawDataHandeler();
        }

        private void SendUdpMsg()
        {
            // Host-mode tick: the host builds and sends its next request. When it reports failure,
            // the session ends. Otherwise repeatCounter counts down to 0 and stays there until
            // currHost_EndParseData refills it.
            if (!currHost.CreateAndSendRequest(repeatCounter))
            {
                // If timer1 was stopped, Run is flipped first through the Start handler.
                if (!timer1.Enabled) toolStripButtonStart_Click(toolStripButtonStart, EventArgs.Empty);
                ClearForm();
            }
            else
            {
                if (repeatCounter > 0) repeatCounter--;
            }

        }

        private void SendRawUdpMsg()
        {
            // Hands the whole queue to the host's raw sender, with a 400 ms gap while a settings
            // write is pending and none otherwise.
            if (serialTxBuff != null)
                currHost.SendRawMsg(serialTxBuff, serialSendPause ? 400 : 0);
            else
                currHost.SendRawMsg(serialTxBuff, 0);
        }

        private void currHost_ReceiveRawData(object sender, SendEventArgs e)
        {
            // Raw replies relayed by the host are split into frames and parsed like serial input.
            if (e.Data != null)
                MessageRawReceived(e.Data, e.Msg);
        }
        private void currHost_SendData(object sender, SendEventArgs e)
        {
            // Every frame the host wants sent is logged, unless its text is empty, and then
            // broadcast.
            if (e.Msg.Length > 0) TextToInfoTextBox(e.Msg,true);
            SendDataToHost(e.Data);
        }

        private void SendDataToHost(byte[] data)
        {
            // Each transmitter sends the same datagram to the broadcast endpoint. The try is
            // outside the loop, so an exception is swallowed and the remaining clients are
            // skipped.
            if (UdpTransmArr != null)
                try
                {
                    foreach (UdpClient uc in UdpTransmArr)
                        uc.Send(data, data.Length, hostEndPoint);
                }
                catch { }
        }

        #endregion

        #region Udp

        /// <summary>
        /// Вставка объекта и сообщения
        /// </summary>
        private void ReceiveUdpMessages()
        {
            // With Parse null, ReceiveCallback queues datagrams into udpInQueue, which timerUdpIn
            // drains on the UI thread. Nothing starts before InitListener has created the
            // listener.
            if (UdpListener != null && connState != null)
            {
                lock (connState)
                {
                    connState.Parse = null;
                    connState.info="Main";
                }
                timerUdpIn.Start();
            }
        }
        public static Queue<byte[]> udpInQueue = new Queue<byte[]>();
        private void ParseMsg(byte[] data)
        {
            if (data != null)
            {
                DataToHost(data);
            }
        }

        /// <summary>
        /// Any address, port 0: the endpoint slot given to EndReceive, which fills in the sender.
        /// </summary>
        private static IPEndPoint resEp = new IPEndPoint(IPAddress.Any, 0);
        private void DataToHost(byte[] data)
        {
            // Invoke keeps Host parsing on the UI thread. Called from timerUdpIn_Tick it is
            // already there and parses directly. Datagrams that arrive with no session are
            // dropped.
            if (this.InvokeRequired)
            {
                VoidCallByteArr iac = new VoidCallByteArr(DataToHost);
                this.Invoke(iac, new object[] { data });
            }
            else
            {
                if(currHost!=null)currHost.ParseData(data);
            }
        }

        #endregion

        #region EventReaction
        private void timer1_Tick(object sender, EventArgs e)
        {
            // While Run is on, each tick re-enables the form and runs the session's request. While
            // it is off, enableForm counts ticks down and re-enables the form at 0. It then stays
            // at 0 until SetDataToDev sets 10 again.
            if (bRun)
            {
                if (!this.Enabled)
                {
                    this.Enabled = true;
                }
                if (reqCall!=null)
                reqCall();
            }
            else if (enableForm > 0)
            {
                enableForm--;
                if (enableForm == 0 && !this.Enabled)
                {
                    this.Enabled = true;
                }
            }
        }

        private void dataGridView1_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // New rows would otherwise start with a selection; the grid is display-only, so none
            // is kept.
            dataGridView1.ClearSelection();
        }

        private void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            dataGridView1.ClearSelection();
        }

        private void TextToInfoTextBox(string msg, bool increment)
        {
            // Callable from the serial thread, which goes through Invoke. increment true writes a
            // numbered line "n<TAB>msg" and advances infoMsgIndex; false writes the text alone.
            if (textBoxMsgInfo.InvokeRequired)
            {
                AddStringCall iac = new AddStringCall(TextToInfoTextBox);
                textBoxMsgInfo.Invoke(iac, new object[] { msg, increment });
            }
            else
            {
                if (increment)
                {
                    infoMsgIndex++;
                    textBoxMsgInfo.AppendText(infoMsgIndex.ToString()+"\t" + msg + "\r\n");
                }
                else
                {
                    textBoxMsgInfo.AppendText(msg + "\r\n");
                }
            }
        }

        /// <summary>
        /// Report folder under the current directory, used by F3 and by reports saved
        /// automatically.
        /// </summary>
        private const string DIR_REPORT = @"\Reports";
        private void treeView1_KeyDown(object sender, KeyEventArgs e)
        {
            // The shortcuts exist only with -etrue. F3 opens the report folder in explorer.exe if
            // it exists. F4 needs the host root selected and a known loader version; after a
            // confirmation it updates the host's firmware. It uses the images picked in
            // FormFirmware, or, with -l and a cancelled dialog, an empty queue that FirmwareUpdate
            // passes on as null. Any exception is swallowed.
            if (devEdit)
            {
                if (e.KeyCode == Keys.F3)
                {
                    if (Directory.Exists(Environment.CurrentDirectory + DIR_REPORT))
                    {
                        System.Diagnostics.Process p = new System.Diagnostics.Process();
                        p.StartInfo = new System.Diagnostics.ProcessStartInfo("explorer.exe", Environment.CurrentDirectory + DIR_REPORT);
                        p.Start();
                    }
                }
                else if (e.KeyCode == Keys.F4)
                {
                    try
                    {
                        if (devEdit && currHost != null && currHost.LdrInfo != null && treeView1.SelectedNode.Equals(treeView1.Nodes[0]) && MessageBox.Show("Upload Firmware?", "Warning!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            FormFirmware ffr = new FormFirmware(null);
                            ffr.ShowDialog();
                            if (ffr.DialogResult == System.Windows.Forms.DialogResult.OK)
                            {
                                FirmwareUpdate(ffr.Ats);
                            }
                            else if (loadFromFile)
                            {
                                FirmwareUpdate(new Queue<FormLoader.AppToSend>());
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        private void currHost_NodeCreated(object sender, EventArgs e)
        {
            // Replaces the root's children with the host's configured device nodes and selects the
            // root.
            Host h = (Host)sender;
            TreeNode tn = treeView1.Nodes[0];
            if (tn!=null)
            {
                treeView1.SelectedNode = tn;
                tn.Nodes.Clear();
                foreach (ZalveFen.TPv3.Device node in h.devCfg.nodes)
                {
                    tn.Nodes.Add(node);
                }
                tn.ExpandAll();
            }
        }
        private void currHost_EndParseData(object sender, ParseEventArgs e)
        {
            // Each parsed host reply is logged, refills repeatCounter and may update the host info
            // box.
            Host h = (Host)sender;
            TextToInfoTextBox("in  " + e.Msg,true);
            repeatCounter = REPEAT_MAX;
            HostInfoToForm(h);
        }

        private void currHost_ParseError(object sender, ZalveFen.TPv3.Device.ErrorEventArgs e)
        {
            // A host parse error is logged with a *** prefix and ends the session.
            TextToInfoTextBox("*** "+e.Name+" - " + e.Error,false);
            ClearForm();
        }

        private void currHost_GetHis(object sender, EventArgs e)
        {
            // A history reply pushes the next poll back and replaces the history box with the
            // host's lines.
            ResetTimerInterval();
            Host h = (Host)sender;
            AddTextToHisTextBox(h.his.HisStr);
        }

        private void AddTextToHisTextBox(string[] his)
        {
            // Host events may be raised off the UI thread, so the lines are set through Invoke.
            if (textBoxHistory.InvokeRequired)
            {
                SetLinesCall slc = new SetLinesCall(AddTextToHisTextBox);
                textBoxHistory.Invoke(slc, new object[] { his });
            }
            else
            {
                textBoxHistory.Lines = his;
            }
        }
        private void HostInfoToForm(Host h)
        {
            // Only getDev replies carry host info. Showing it also enables Edit while the root is
            // selected.
            if (h.msgType == HostMsgID.getDev)
            {
                BoxHostInfoSetLines(h.HostInfo);
                if (treeView1.SelectedNode == treeView1.Nodes[0] && !toolStripButtonEdit.Enabled)
                {
                    toolStripButtonEdit.Enabled = true;
                }
            }
        }


        private delegate void SetLinesCall(string[] lines);

        private void BoxHostInfoSetLines(string[] lines)
        {
            if (textBoxHostInfo.InvokeRequired)
            {
                SetLinesCall slc = new SetLinesCall(BoxHostInfoSetLines);
                textBoxHostInfo.Invoke(slc, new object[] { lines });
            }
            else
            {
                textBoxHostInfo.Lines = lines;
            }
        }



        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Child nodes are devices and show the device panel, filled only when the device has
            // sent its data and is not lost. Reselecting the current device changes nothing. The
            // root shows the host panel, clears the device view, and enables Edit only once the
            // host has answered getDev.
            if (e.Node.Parent != null)
            {
                panelHost.Visible = false;
                panelDev.Visible = true;
                ZalveFen.TPv3.Device node = (ZalveFen.TPv3.Device)e.Node;
                if (node.Equals(currDev) == false)
                {
                    currDev = node;
                    if (node.msgCode[ZalveFen.TPv3.Message_ID.Data] && !node.Lost)
                    {
                        FillDevForm(node);
                    }
                    else
                    {
                        ClearDevForm(node);
                    }
                }
            }
            else
            {
                panelHost.Visible = true;
                panelDev.Visible = false;
                if (currDev != null)
                {
                    ClearDevForm(currDev);
                    currDev = null;
                }
                if (currHost != null && currHost.msgType == HostMsgID.getDev)
                {
                    toolStripButtonEdit.Enabled = true;
                }
                else
                {
                    toolStripButtonEdit.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Событие от устройства которого зарефрешили данные
        /// </summary>
        private void currHost_NodeRenew(object sender, EventArgs e)
        {
            // Shared by host devices and DevCtr entries. Only the shown device touches the panel.
            // It gets a full fill when the panel is empty, an update otherwise, or a clear when
            // its data is gone or it is lost. With -etrue, a device with reporting on and an alarm
            // saves a report file without showing it.
            ZalveFen.TPv3.Device currentNode = (ZalveFen.TPv3.Device)sender;
            if (currentNode.Equals(currDev))
            {
                if (currentNode.msgCode[ZalveFen.TPv3.Message_ID.Data] && !currentNode.Lost)
                {
                    if (formEmpty)
                    {
                        FillDevForm(currentNode);
                    }
                    else
                    {
                        UpdateDevForm(currentNode);

                    }
                }
                else if (!formEmpty)
                {
                    ClearDevForm(currentNode);
                }
            }
            if (devEdit && currentNode.ReportEnabled && currentNode.AlarmOccured)
            {
                Report(false);
            }
        }
        #endregion
        #region DataGridOperation
        private void FillDevForm(ZalveFen.TPv3.Device dev)
        {
            // Rebuilds every row from dev.Par in order, so row i matches Par[i]. Min and Max cells
            // carry the two flag markers; for example, RF block on and alarm off give "[■ □] "
            // before the limit. Value cells use the bold style, and rows are coloured by alarm.
            // Without parameters the grid is hidden.
            textBoxName.Text = dev.Name;
            textBoxAttr.Lines = dev.Attr;
            textBoxWarn.Lines = dev.Warnings;
            panelDev.Visible = true;
            devParList.Clear();
            if (dev.Par != null)
            {
                foreach (ZalveFen.TPv3.Device.Parameter p in dev.Par)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(dataGridView1, p.NameStr, p.ValueStr, "[" + (p.Settings.MinRfBlockOn ? OnSym : OffSym) + " " + (p.Settings.MinAlarmOn ? OnSym : OffSym) + "] " + p.MinStr, "[" + (p.Settings.MaxRfBlockOn ? OnSym : OffSym) + " " + (p.Settings.MaxAlarmOn ? OnSym : OffSym) + "] " + p.MaxStr, p.UnitStr);
                    devParList.Add(row);
                    row.DefaultCellStyle.Font = cellFont;
                    row.DefaultCellStyle.SelectionForeColor= row.DefaultCellStyle.ForeColor = Color.Black;
                    row.Cells[1].Style = valueStyle;
                    SetRowColor(row, p.IsAlarm);

                }
                dataGridView1.Visible = true;
            }
            else
            {
                dataGridView1.Visible = false;
            }
            toolStripButtonEdit.Enabled = true;
            Btns(dev, true);
            formEmpty = false;
        }

        private void ClearDevForm(ZalveFen.TPv3.Device dev)
        {
            // Empties the panel and hides dev's command buttons. formEmpty makes the next renew do
            // a full fill.
            textBoxName.Clear();
            textBoxAttr.Clear();
            textBoxWarn.Clear();
            dataGridView1.Rows.Clear();
            panelDev.Visible=false;
            toolStripButtonEdit.Enabled = false;
            Btns(dev, false);
            formEmpty = true;
        }
        private void UpdateDevForm(ZalveFen.TPv3.Device dev)
        {
            // A response from the device re-enables the command buttons that btn_Click disabled,
            // and the response flag is consumed. With Renew set, the whole panel is rewritten and
            // the form re-enabled. Otherwise only the values and colours change, and a blocked
            // parameter gets the localized block suffix.
            if (dev.Responce&&!panelBtn.Enabled) panelBtn.Enabled = true;
            dev.Responce = false;
            if (dev.Renew)
            {
                 RefreshDevForm(dev);
                 if (!this.Enabled) this.Enabled = true;
            }
            else
            {
                textBoxWarn.Lines = dev.Warnings;
                if (!panelDev.Visible)
                {
                    textBoxName.Text = dev.Name;
                    textBoxAttr.Lines = dev.Attr;
                    panelDev.Visible = true;
                }
                // Row i is assumed to belong to Par[i], as FillDevForm built them; ParCount bounds
                // the loop.
                for (int i = 0; i < dev.ParCount; i++)
                {
                    if (dev.Par[i].Alarm == (byte)ZalveFen.TPv3.ParState.PAR_STATE_BLOCKED)
                        devParList[i].Cells["ColumnVal"].Value = dev.Par[i].ValueStr + " " + ResourceStrings.ParBlockStr;
                    else
                        devParList[i].Cells["ColumnVal"].Value = dev.Par[i].ValueStr;
                    SetRowColor(devParList[i], dev.Par[i].IsAlarm);
                }
            }

        }

        private void RefreshDevForm(ZalveFen.TPv3.Device dev)
        {
            // Rewrites the text boxes and all cells of the existing rows without adding or
            // removing any, and consumes Renew. A null dev is ignored, which matters when
            // SendSerial calls it with no device shown.
            if (dev != null)
            {
                dev.Renew = false;
                textBoxName.Text = dev.Name;
                textBoxAttr.Lines = dev.Attr;
                textBoxWarn.Lines = dev.Warnings;
                if (dev.Par != null)
                {
                    for (int i = 0; i < devParList.Count; i++)
                    {
                        devParList[i].SetValues(new object[]{dev.Par[i].NameStr, dev.Par[i].ValueStr,
                        "["+(dev.Par[i].Settings.MinRfBlockOn?OnSym:OffSym)+" "+(dev.Par[i].Settings.MinAlarmOn?OnSym:OffSym)+"] "+
                        dev.Par[i].MinStr,
                        "[" + (dev.Par[i].Settings.MaxRfBlockOn ? OnSym : OffSym) + " " + (dev.Par[i].Settings.MaxAlarmOn ? OnSym : OffSym) + "] " + 
                        dev.Par[i].MaxStr,
                        dev.Par[i].UnitStr});
                        SetRowColor(devParList[i], dev.Par[i].IsAlarm);
                    }
                    dataGridView1.Visible = true;
                }
                else
                {
                    dataGridView1.Visible = false;
                }
                formEmpty = false;
            }
        }

        /// <summary>
        /// Row colours: pink for a parameter in alarm and pale green (240, 255, 240) otherwise. The
        /// Sel variants are used when a row is selected.
        /// </summary>
        public static readonly Color alarmColor = Color.Pink;
        public static readonly Color alarmSelColor = Color.HotPink;
        public static readonly Color okColor = Color.FromArgb(240, 255, 240);
        public static readonly Color okSelColor = Color.FromArgb(140, 255, 140);

        private void SetRowColor(DataGridViewRow row, bool alarm)
        {
            if (alarm)
            {
                row.DefaultCellStyle.BackColor = alarmColor;
                row.DefaultCellStyle.SelectionBackColor = alarmSelColor;
            }
            else
            {
                row.DefaultCellStyle.BackColor = okColor;
                row.DefaultCellStyle.SelectionBackColor = okSelColor;
            }
        }

        #endregion

        #region Edit

        private void toolStripButtonEdit_Click(object sender, EventArgs e)
        {
            // Polling pauses during the dialog. With the root selected, the host settings dialog
            // opens after a nullMsg and 100 ms waits. OK means the host restarts, so the session
            // ends and Run stays off; Cancel sends another nullMsg.
            bool bRun2 = Run;
            Run = false;
            if (treeView1.Nodes[0] == treeView1.SelectedNode)
            {
                if (currHost != null)
                {
                    System.Threading.Thread.Sleep(100);
                    currHost.SendMsg(HostMsgID.nullMsg);
                    System.Threading.Thread.Sleep(100);
                    FormEditHost f = new FormEditHost(currHost, ci);
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        TextToInfoTextBox("Host restart!!!",false);
                        ClearForm();
                        return;
                    }
                    else
                    {
                        currHost.SendMsg(HostMsgID.nullMsg);
                    }
                }
            }
            else
            {
                // For a device, simple stays true for the host types HostFlash and Host, in raw
                // mode and in serial mode. Only other host types in normal mode get the full
                // dialog.
                System.Threading.Thread.Sleep(200);
                bool simple=true;
                if (currHost != null && currHost.type != ZalveFen.TPv3.DeviceType.HostFlash && currHost.type != ZalveFen.TPv3.DeviceType.Host)
                {
                    if (currHost.RawData == null || currHost.RawData.Enabled == false)
                        simple = false;
                }
                FormEditDev fm = new FormEditDev(currDev.CopyEditParam(), ci, simple);
                // Yes with an edited copy writes it. In serial or raw mode it goes out as frames,
                // under the queue's lock. Otherwise it goes through the host, and the panel is
                // then cleared until fresh data arrives.
                if (fm.ShowDialog() == DialogResult.Yes&&fm.dev!=null)
                {
                    if(currHost==null||currHost.RawData!=null&&currHost.RawData.Enabled==true)
                    {
                         lock (serialTxBuff) SetDataToDev(fm.dev);
                    }
                    else
                    {
                        currHost.SendMsg(fm.dev, currDev.index);
                        ClearDevForm(currDev);
                    }
                }
            }
            Run = bRun2;
        }
        #endregion

        #region Report
        private void toolStripButtonReport_Click(object sender, EventArgs e)
        {
            Report(true);
        }

        private void Report(bool show)
        {
            // Builds an HTML page from the resource header: the date, the host settings when there
            // is a host, then every device that is not lost, with its parameters. Device rows
            // appear only when the tree has exactly one root. show true opens the report dialog;
            // false saves the report into the Reports folder without showing it.
            StringBuilder html = new StringBuilder(Properties.Resources.HTMLheader);
            {
                DateTime dt = DateTime.Now;
                html.Append(string.Format("<div class='par'>{0:G}</div>", dt.ToString("dd MMMM yyyy, HH:mm:ss",ci)));
                html.Append("<table width='100%' border='0' cellpadding='7' cellspacing='0'>");
                if (currHost != null)
                {
                    // HOST INFO
                    html.Append(string.Format("<td colspan='6' align='center' class='head'>{0:G}</td>", (currHost.hostCfg.name.Data.Length > 0) ? currHost.hostCfg.name.Data : "&nbsp;"));
                    // Empty values become &nbsp;, so no table cell is left empty.
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.MacStr, (currHost.MacString.Length > 0) ? currHost.MacString : "&nbsp;", "par"));
                    if(currHost.LdrInfo!=null)
                    {
                        html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.LdrVerStr, currHost.LdrInfo.ToString(), "par"));
                    }
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.HostVerStr, (currHost.ver.Length > 0) ? currHost.ver : "&nbsp;", "par"));
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.IpAddrStr, currHost.IpString, "par"));
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.MaskStr, currHost.MaskString, "par"));
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.GatewayStr, currHost.GatewayString, "par"));
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.HtmlPortStr, (currHost.httpCfg.Port).ToString(), "par"));
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.UdpPortStr, (currHost.hostCfg.udpPort).ToString(), "par"));
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.ModeStr, currHost.hostCfg.ConnTypeStr, "par"));
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.PhoneStr, (currHost.hostCfg.gsmPhone.Data.Trim().Length > 0) ? currHost.hostCfg.gsmPhone.Data : "&nbsp;", "par"));
                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.RepSmsStr, (currHost.hostCfg.gsmRepTime).ToString(), "par"));
                    if (currHost.type == ZalveFen.TPv3.DeviceType.TV_CPU5000_U || currHost.type == ZalveFen.TPv3.DeviceType.Host)
                    {
                        html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.SmsLangStr, (currHost.SmsLangStr), "par"));
                    }
                    else
                    {
                        html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.HisAndSmsLangStr, (currHost.SmsLangStr), "par"));
                    }
                    // AddFields lists the optional settings this host has. Each known one adds a
                    // row, and unknown ones are skipped.
                    if (currHost.AddFields != null)
                    {
                        foreach (ParamID param in currHost.AddFields)
                        {
                            switch(param)
                            {
                                case ParamID.DnsAddr:
                                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.DnsIpStr, (currHost.hostCfg.DnsString.Length > 0) ? currHost.hostCfg.DnsString : "&nbsp;", "par"));
                                    break;
                                case ParamID.SmtpServer:
                                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.SmtpServerStr, (currHost.hostCfg.Smtp.Data.Trim().Length > 0) ? (currHost.hostCfg.Smtp.Data) : "&nbsp;", "par"));
                                    break;
                                case ParamID.Email:
                                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.EmailStr, (currHost.hostCfg.Email.Data.Trim().Length > 0) ? (currHost.hostCfg.Email.Data) : "&nbsp;", "par"));
                                    break;
                                case ParamID.RS232:
                                    // Each RS-232 setting is stored as an index into the matching
                                    // text table.
                                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, "RS-232:", Host.RS232_Settings.BaudStr[currHost.hostCfg.rs232.BaudIndex] + ", " + Host.RS232_Settings.CharLenStr[currHost.hostCfg.rs232.CharLenIndex] + ", " + Host.RS232_Settings.ParityStr[currHost.hostCfg.rs232.ParityIndex] + ", " + Host.RS232_Settings.StopBitStr[currHost.hostCfg.rs232.StopBitIndex], "par"));
                                    break;
                                case ParamID.RstTime:
                                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.RstStr, Host.RstTime.Mode[currHost.hostCfg.Rst.ModeIndex] + ", " + currHost.hostCfg.Rst.Time.ToString(Host.RstTime.TimeFormat[currHost.hostCfg.Rst.ModeIndex]), "par"));
                                    break;
                                case ParamID.SnmpData:
                                    html.Append(string.Format(FORMAT_ADD_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.SnmpStr+":", (currHost.Snmp.EnableSnmp ? (ResourceStrings.EnabledStr) : (ResourceStrings.DisabledStr)), "par"));
                                    break;
                            }
                        }
                    }

                    html.Append("<td colspan='5' >&nbsp;</td>");
                }
                if (treeView1.Nodes.Count == 1)
                {
                    for (int d = 0; d < treeView1.Nodes[0].Nodes.Count; d++)
                    {
                        ZalveFen.TPv3.Device device = (ZalveFen.TPv3.Device)treeView1.Nodes[0].Nodes[d];
                        if (!device.Lost)
                        {
                            string sAttr4 = "";
                            // The device row shows Attr[3] after the name when there are more than
                            // three attributes, and Attr[0] in its own cell.
                            if (device.Attr.Length > 3) sAttr4 = device.Attr[3];
                            html.Append(string.Format(FORMAT_DEV_ROW, FIRST_CELL_WIDTH, device.Name + "(" + device.Lan.ToString() + ") " + sAttr4, device.SerialNr, device.Attr[0], "head"));
                            if (device.Par != null && device.Par.Length > 0)
                            {
                                // Header row: widths 400, four times 150, and 50. All six cells
                                // get class ph with no suffix.
                                html.Append(string.Format(FORMAT_PAR_ROW, FIRST_CELL_WIDTH, ResourceStrings.ParameterStr, CELL_WIDTH, ResourceStrings.ValueStr, CELL_WIDTH, ResourceStrings.MinStr, CELL_WIDTH, ResourceStrings.MaxStr, CELL_WIDTH, ResourceStrings.ScaleStr, 50, DeviceManager.Properties.Settings.Default.Sort?(SORTstr+ResourceStrings.CalcStr): ResourceStrings.CalcStr, "ph", "ph", "ph", ""));

                                foreach (ZalveFen.TPv3.Device.Parameter p in device.Par)
                                {
                                    html.Append(ParStrToHtmlStr(p));
                                }
                            }
                            html.Append("<td colspan='5' >&nbsp;</td>");
                        }
                    }
                }
                html.Append("</table></body></html>");

                FormReport f = new FormReport(html.ToString(), dt, ci);
                if (show)
                {
                    f.ShowDialog();
                }
                else
                {
                    string dirName = Environment.CurrentDirectory + DIR_REPORT;
                    f.SaveReport(dirName);
                    f.Close();
                }
            }
        }

        /// <summary>
        /// Device row: the name cell, then two spanned cells for {2} and {3}, all with class {4}.
        /// </summary>
        private const string FORMAT_DEV_ROW = "<tr><td width='{0:D}' class='{4:G}'>{1:G}</td><td colspan='2' class='{4:G}'>{2:G}</td><td colspan='3' class='{4:G}'>{3:G}</td></tr>";
        /// <summary>
        /// Six cells: widths at {0}, {2}, {4}, {6}, {8} and {10}, texts at the odd indexes. The
        /// first, second, fifth and sixth cells use class {12}, Min uses {13} and Max {14}. {15} is
        /// appended to every class, e.g. "par bgAlarm" for a parameter in alarm.
        /// </summary>
        private const string FORMAT_PAR_ROW = "<tr><td width='{0:D}' class='{12:G}{15:G}'>{1:G}</td><td width='{2:D}' class='{12:G}{15:G}'>{3:G}</td><td width='{4:D}' class='{13:G}{15:G}'>{5:G}</td><td width='{6:D}' class='{14:G}{15:G}'>{7:G}</td><td width='{8:D}' class='{12:G}{15:G}'>{9:G}</td><td width='{10:D}' class='{12:G}{15:G}'>{11:G}</td></tr>";
        /// <summary>
        /// A label cell plus one value cell spanning the other five columns.
        /// </summary>
        private const string FORMAT_ADD_PAR_ROW = "<tr><td width='{0:D}' class='{3:G}'>{1:G}</td><td colspan='5' class='{3:G}'>{2:G}</td></tr>";
        
        private string ParStrToHtmlStr(ZalveFen.TPv3.Device.Parameter p)
        {
            // The Value, Min, Max and Scale cells each end with the unit, and the Calc cell is 50
            // wide.
            return string.Format(
                        FORMAT_PAR_ROW,
                        FIRST_CELL_WIDTH,
                        p.NameStr,
                        CELL_WIDTH, p.ValueStr + " " + p.UnitStr,
                        CELL_WIDTH, "[" + (p.Settings.MinRfBlockOn ? OnSym : OffSym) + " " + (p.Settings.MinAlarmOn ? OnSym : OffSym) + "] " + p.MinStr + " " + p.UnitStr,
                        CELL_WIDTH, "[" + (p.Settings.MaxRfBlockOn ? OnSym : OffSym) + " " + (p.Settings.MaxAlarmOn ? OnSym : OffSym) + "] " + p.MaxStr + " " + p.UnitStr,
                        CELL_WIDTH, p.ScaleStr + " " + p.UnitStr,
                        50, p.CalcStr,
                        "par", "par", "par",
                        (p.IsAlarm) ? " bgAlarm" : ""
                    );
        }
        private const int FIRST_CELL_WIDTH = 400;
        private const int CELL_WIDTH = 150;

        /// <summary>
        /// A double click on the header flips the saved Sort setting, and the header mark and the
        /// grid follow at once. (Mono never raises ColumnHeaderMouseDoubleClick, hence the hit test.)
        /// </summary>
        private void dataGridView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && dataGridView1.HitTest(e.X, e.Y).Type == DataGridViewHitTestType.ColumnHeader)
            {
                Properties.Settings s=Properties.Settings.Default;
                s.Sort = !s.Sort;
                Properties.Settings.Default.Save();
                if (Properties.Settings.Default.Sort)
                {
                    ColumnUnit.HeaderText = SORTstr + unitStr;
                }
                else
                    ColumnUnit.HeaderText = unitStr;
                FillDevForm(currDev);
            }
        }
        #endregion
        #region Events
        private void toolStripLabel1_MouseUp(object sender, MouseEventArgs e)
        {
            // Right click opens the language menu; left click shows the About dialog.
            if (e.Button == MouseButtons.Right)
            {
                contextMenuStripLang.Show(MousePosition);
            }
            else if(e.Button == MouseButtons.Left)
            {
                About ab = new About();
                ab.ShowInTaskbar = false;
                ab.ShowDialog();
            }
        }

        private void toolStripMenuItemLang_Click(object sender, EventArgs e)
        {
            // A different language is saved and the program restarts, because the UI culture is
            // applied only in the constructor. Picking the current language only saves again and
            // redraws the check marks.
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            switch (item.Name)
            {
                case "toolStripMenuItemDef": 
                    {
                        if (Properties.Settings.Default.Lang != 0)
                        {
                            Properties.Settings.Default.Lang = 0;
                            this.Update();
                            Properties.Settings.Default.Save();
                            Application.Restart();
                        }
                    } break;
                case "toolStripMenuItemRu": 
                    {
                        if(Properties.Settings.Default.Lang!=2)
                        {
                            Properties.Settings.Default.Lang = 2;
                            Properties.Settings.Default.Save();
                            Application.Restart();
                        }
                    } break;
                case "toolStripMenuItemEn":
                    {
                        if(Properties.Settings.Default.Lang!=1)
                        {
                            Properties.Settings.Default.Lang = 1;
                            Properties.Settings.Default.Save();
                            Application.Restart();
                        }
                    }break;
            }
            Properties.Settings.Default.Save();
            SelLang();
        }
        #endregion
        #region FirmUpdate
        private bool LoadApp(CultureInfo ci, FormDevices.LdrObj ldrObj, Queue<FormLoader.AppToSend> ats)
        {
            // Runs FormLoader modally; any result except Abort counts as success. The loader's UDP
            // clients replace UdpTransmArr, so later host traffic uses them.
            bool result = false;
            FormLoader fl=new FormLoader(ci, ldrObj, ats);
            if (fl.ShowDialog() != DialogResult.Abort) result = true;
            UdpTransmArr = fl.UdpTransmArr;
            fl.Close();
            return result;
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            FirmwareUpdate(null);
        }

        private object SwitchToLoader(Host h)
        {
            // With a host, it waits 1 s, sends jmpLdr with a key built from the host's Key2 and
            // ends the session. An exception there is reported as a date-time problem and returns
            // null. It then searches up to 10 device lists, each polled up to 10 times one second
            // apart, for a loader matching the host's MAC, or any loader without a host. Returns
            // the LdrObj or null after at least 110 s.
            if (h != null)
            {
                System.Threading.Thread.Sleep(1000);
                try
                {
                    byte[] b = Loader.GetLoaderKey(currHost.Key2());
                    currHost.SendMsg(HostMsgID.jmpLdr, b);
                    b = ZalveFen.TPv3.GetSubArray(b, 0, 8);
                    ClearForm();
                }
                catch { TextToInfoTextBox(currHost.hostCfg.name.Data + " update error!!! Bad date-time settings!!!",false);  return null; }
            }
            object o = null;
            for(int i=0;i<10;i++)
            {
                FormDevices ff = new FormDevices(ci, true);
                System.Threading.Thread.Sleep(1000);
                for(int j=0;j<10;j++)
                {
                    if (h != null) o = ff.GetObjectFromList(h.Mac);
                    else o = ff.GetLoader();
                    if (o != null && o.GetType() == typeof(FormDevices.LdrObj)) { break; }
                    else 
                    { 
                        o = null; 
                        System.Threading.Thread.Sleep(1000);
                        ff.CreateConnList();}
                }
                ff.Close();
                ff.Dispose();
                if (o != null) break;
            }
            return o;
        }

        private void LoadFirmwareFromFile()
        {
            // Used by the file watcher: finds any loader, since no host is given, behind a wait
            // dialog and runs FormLoader without preset images. Only an Abort result is reported
            // as an error.
            FormMsg f = new FormMsg("Please wait", SwitchToLoader,null);
            f.ShowDialog();
            object o = f.o;
            f.Dispose();
            if (o != null)
            {
                FormLoader fl = new FormLoader(ci, (FormDevices.LdrObj)o, null);
                if (fl.ShowDialog() == DialogResult.Abort)
                {
                    MessageBox.Show(ResourceStrings.LdrWriteErrStr, ResourceStrings.ErrStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }


        private void fsw_Changed(Object sender, FileSystemEventArgs e)
        {
            // Events stay off during the load, so further writes to the file cannot start it
            // again. They come back on afterwards, even when the load failed.
            fsw.EnableRaisingEvents = false;
            try
            {
                LoadFirmwareFromFile();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            fsw.EnableRaisingEvents = true;
        }
        public static FileSystemWatcher fsw=null;
        public static string fswPath = null;
        private object WriteSettings(Host h)
        {
            // Waits for the device to come back as a normal host with the same MAC, using the 10 ×
            // 10 one-second search of SwitchToLoader. It then hooks the host's SendData so its
            // frames are logged and broadcast, and sends setData with the MAC. Returns the found
            // object or null.
            object o = null;
            System.Threading.Thread.Sleep(1000);
            for (int i = 0; i < 10; i++)
            {
                FormDevices ff = new FormDevices(ci, false);
                System.Threading.Thread.Sleep(1000);
                for (int j = 0; j < 10; j++)
                {
                    o = ff.GetObjectFromList(h.Mac);
                    if (o != null && o.GetType() == typeof(FormDevices.SelObj)) { break; }
                    else
                    {
                        o = null;
                        System.Threading.Thread.Sleep(1000);
                        ff.CreateConnList();
                    }
                }
                ff.Close();
                ff.Dispose();
                if (o != null) break;
            }
            if (o != null)
            {
                h.SendData += new Host.SendDataHandler(currHost_SendData);
                h.SendMsg(HostMsgID.setData, h.Mac);
            }
            return o;
        }

        private  void FirmwareUpdate(Queue<FormLoader.AppToSend> eats)
        {
            // Polling stops, and a wait dialog switches the host to its loader. A null eats means
            // the images come from the host: its loader update first, then its application update,
            // each only if present. An empty queue becomes null. After a good write the user may
            // restore settings through WriteSettings. The session is not restarted here, because
            // SwitchToLoader already cleared it.
            if (currHost != null)
            {
                Run=false;
                this.Cursor = Cursors.WaitCursor;
                Cursor.Show();
                Host h = currHost;
                FormMsg f = new FormMsg(ResourceStrings.SwitchToLdrStr, SwitchToLoader, h);
                f.ShowDialog();
                object o = f.o;
                f.Dispose();
                this.Cursor = Cursors.Default;
                Cursor.Show();
                if (o != null)
                {
                    Queue<FormLoader.AppToSend> ats = eats;
                    if (ats == null)
                    {
                        ats = new Queue<FormLoader.AppToSend>();
                        if (h.UpdateLdr != null)
                        {
                            ats.Enqueue(new FormLoader.AppToSend(h.UpdateLdr.GetBinData(), h.UpdateLdr.Info.ToString(), LdrMsg.MSG_LDR, h.UpdateLdr.ConfAddr));
                        }
                        if (h.UpdateApp != null)
                        {
                            ats.Enqueue(new FormLoader.AppToSend(h.UpdateApp.GetBinData(), h.UpdateApp.Info.ToString(), LdrMsg.MSG_APP, h.UpdateApp.ConfAddr));
                        }
                    }
                    else if (ats.Count == 0) ats = null;
                    if (!LoadApp(ci, (FormDevices.LdrObj)o, ats))
                    {
                        MessageBox.Show(ResourceStrings.LdrWriteErrStr, ResourceStrings.ErrStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        splitContainer2.Visible = true;
                    }
                    else
                    {
                        if (MessageBox.Show(ResourceStrings.WriteSettingsStr, ResourceStrings.InfoStr, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                        {
                            this.Cursor = Cursors.WaitCursor;
                            Cursor.Show();
                            System.Threading.Thread.Sleep(1000);
                            f = new FormMsg(ResourceStrings.WriteSettingsStr, WriteSettings, h);
                            f.ShowDialog();
                            f.Dispose();
                            this.Cursor = Cursors.Default;
                            Cursor.Show();
                        }
                        splitContainer2.Visible = true;
                        MessageBox.Show(ResourceStrings.LdrWriteComlStr, ResourceStrings.InfoStr, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Clients used to broadcast to the host. StartHost and LoadApp set them, and FormClosing
        /// closes them.
        /// </summary>
        private UdpClient[] UdpTransmArr;
        private void rawModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Flips the host's raw redirect, mirrors the new state in the check image and restarts
            // the session in the new mode through StartHostRaw.
            Host.Redirect h = currHost.RawData;
            h.Enabled = !h.Enabled;
            if (currHost.RawData.Enabled)
            {
                rawModeToolStripMenuItem.Image = Properties.Resources.Sel16x16;
            }
            else
            {
                rawModeToolStripMenuItem.Image = null;
            }
            StartHostRaw();
        }

        private void treeView1_MouseUp(object sender, MouseEventArgs e)
        {
            // The raw-mode menu opens only on a right click with the host root selected and a host
            // that offers RawData.
            if (e.Button == MouseButtons.Right)
            {
                if (currHost != null && currHost.RawData != null && treeView1.SelectedNode.Equals(treeView1.Nodes[0]))
                {
                    this.contextMenuStripRaw.Show(MousePosition);
                }
            }
        }

        private void timerUdpIn_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread on every timerUdpIn tick and drains the whole queue. Count is
            // read without the lock, so it is checked again under the lock before Dequeue.
            while (udpInQueue.Count > 0)
            {
                byte[] data;
                lock (udpInQueue) data = udpInQueue.Count > 0 ? udpInQueue.Dequeue() : null;
                ParseMsg(data);
            }
        }

        public class RawMsgToSend
        {
            /// <summary>
            /// One queued frame: the bytes to write and the decoder's text, logged when the frame
            /// goes out.
            /// </summary>
            public List<byte> rawData;
            public string textMsg;
            public RawMsgToSend() { }
        }

        /// <summary>
        /// A device carrying the polling state used by CreateReq. lifeTime starts at MAX_LIFE_TIME.
        /// </summary>
        public class DevCtr : ZalveFen.TPv3.Device
        {
            public const byte MAX_LIFE_TIME = 3;
            private E_Task task;
            /// <summary>
            /// Command number used in the request while Task is T_Command.
            /// </summary>
            public byte cmd;

            /// <summary>
            /// The values double as bit positions in CreateReq's tasks mask; for example,
            /// T_GetValues = 3 sets the bit worth 8.
            /// </summary>
            public enum E_Task
            {
                T_None = 0,
                T_Scan = 1,
                T_GetAllData = 2,
                T_GetValues = 3,
                T_Command = 4,
                T_SetData = 5,
                T_SetLAN = 6
            }

            public E_Task Task
            {
                get { return task; }
                set
                {
                    // Assigning a task clears the reply flag it waits for, so CreateReq's next
                    // check sees only replies that arrived after the request. Scan, Command and
                    // SetLAN wait for Response, GetAllData and SetData for Data, and GetValues for
                    // both value flags. T_None clears nothing.
                    task = value;
                    switch (task)
                    {
                        case E_Task.T_Scan:
                        case E_Task.T_Command:
                        case E_Task.T_SetLAN:
                            msgCode[ZalveFen.TPv3.Message_ID.Response] = false;
                            break;
                        case E_Task.T_GetAllData:
                        case E_Task.T_SetData:
                            msgCode[ZalveFen.TPv3.Message_ID.Data] = false;
                            break;
                        case E_Task.T_GetValues:
                            msgCode[ZalveFen.TPv3.Message_ID.VarData] = msgCode[ZalveFen.TPv3.Message_ID.VarValues] = false;
                            break;
                    }
                }
            }

            public DevCtr(byte addr) : base(addr)
            {
                lifeTime = MAX_LIFE_TIME;
            }

            public void Reset()
            {
                // Writes the task field directly and bypasses the setter, so no reply flags are
                // cleared; ResetParam handles the parameters.
                cmd = 0;
                task = E_Task.T_None;
                ResetParam();
            }
        }

        /// <summary>
        /// Delegate shapes used to marshal calls back to the UI thread through Invoke.
        /// </summary>
        private delegate void AddStringCall(string str, bool increment);
        private delegate void VoidCallVoid();
    }
}
