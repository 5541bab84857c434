/*
 * The main window of a password keeper. It switches between four panels inside pnlContainer: an
 * empty default panel, password entry for an existing file, password choice for a new database,
 * and the database editor. _curPhase records which stage is active, and most handlers return early
 * when called in the wrong phase. A file is opened in two steps: Open only records the path, and
 * btnEnterPasswordOK_Click loads it before DisplayDatabase builds the account tree. Edits in the
 * text fields set a pending flag that ApplyAccountChanges copies into the selected Account, while
 * SaveDatabase writes the file plus a .bak copy. CheckForChanges and CheckForAccountChanges guard
 * every step that would lose edits, and the tree supports drag-and-drop reparenting, with the
 * hover highlight state kept in tvAccounts.Tag.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PassKeeper.Data;
using PassKeeper.Properties;

namespace PassKeeper.Gui
{
 /// <summary>
 /// Summary description for Main.
 /// </summary>
 public class Main : System.Windows.Forms.Form
 {
  #region IDE Generated Code
  /// <summary>
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.Container components = null;
  
  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
   if (disposing)
   {
    if (components != null)
    {
     components.Dispose();
    }
   }
   
   base.Dispose(disposing);
  }
  
  private System.Windows.Forms.TableLayoutPanel tlpMain;
  private System.Windows.Forms.ToolStrip tsMain;
  private System.Windows.Forms.ToolStripButton tsbOpen;
  private System.Windows.Forms.ToolStripButton tsbClose;
  private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
  private System.Windows.Forms.ToolStripButton tsbApply;
  private System.Windows.Forms.ToolStripButton tsbSave;
  private System.Windows.Forms.ToolStripButton tsbSetDefault;
  private System.Windows.Forms.StatusStrip statusStrip1;
  private System.Windows.Forms.ToolStripStatusLabel lblStatusMessage;
  private System.Windows.Forms.OpenFileDialog dlgOpenFile;
  private System.Windows.Forms.SaveFileDialog dlgSaveFile;
  private System.Windows.Forms.Panel pnlContainer;
  private System.Windows.Forms.Panel pnlDatabase;
  private System.Windows.Forms.Panel pnlDefault;
  private System.Windows.Forms.Panel pnlEnterPassword;
  private System.Windows.Forms.ToolStripButton tsbNew;
  private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
  private System.Windows.Forms.TableLayoutPanel tlpEnterPassword;
  private System.Windows.Forms.Label lblEnterPassword;
  private System.Windows.Forms.TextBox txtEnterPassword;
  private System.Windows.Forms.Button btnEnterPasswordOK;
  private System.Windows.Forms.Button btnEnterPasswordCancel;
  private System.Windows.Forms.FlowLayoutPanel flpEnterPassword;
  private System.Windows.Forms.TabControl tabDatabase;
  private System.Windows.Forms.TabPage tbpAccounts;
  private PassKeeper.Gui.SplitContainerFix sptDatabase;
  private System.Windows.Forms.TableLayoutPanel tlpAccounts;
  private System.Windows.Forms.TableLayoutPanel tlpFields;
  private System.Windows.Forms.LinkLabel lnkUri;
  private System.Windows.Forms.Label lblName;
  private System.Windows.Forms.Label lblUsername;
  private System.Windows.Forms.Label lblRemarks;
  private System.Windows.Forms.Label lblPassword;
  private System.Windows.Forms.Label lblEmailAddress;
  private System.Windows.Forms.TextBox txtName;
  private System.Windows.Forms.TextBox txtUri;
  private System.Windows.Forms.TextBox txtUsername;
  private System.Windows.Forms.TextBox txtPassword;
  private System.Windows.Forms.TextBox txtEmailAddress;
  private System.Windows.Forms.TextBox txtSpacer;
  private System.Windows.Forms.TextBox txtRemarks;
  private System.Windows.Forms.TabPage tbpPassword;
  private System.Windows.Forms.Button btnChangePassword;
  private System.Windows.Forms.TextBox txtChangePassword2;
  private System.Windows.Forms.Label lblChangePassword2;
  private System.Windows.Forms.TextBox txtChangePassword1;
  private System.Windows.Forms.Label lblChangePassword1;
  private System.Windows.Forms.Button btnAccountRemove;
  private System.Windows.Forms.Button btnAccountAdd;
  private System.Windows.Forms.TreeView tvAccounts;
  private System.Windows.Forms.Label lblAccountCount;
  private System.Windows.Forms.Label lblChangePasswordInstruction;
  private System.Windows.Forms.Panel pnlNewPassword;
  private System.Windows.Forms.TableLayoutPanel tlpNewPassword;
  private System.Windows.Forms.FlowLayoutPanel flpNewPassword;
  private System.Windows.Forms.Label lblNewPassword;
  private System.Windows.Forms.TextBox txtNewPassword1;
  private System.Windows.Forms.Button btnNewPasswordOK;
  private System.Windows.Forms.Button btnNewPasswordCancel;
  private System.Windows.Forms.Label lblNewPassword2;
  private System.Windows.Forms.TextBox txtNewPassword2;
  private System.Windows.Forms.Label lblNewPasswordInstruction;
  private System.Windows.Forms.FlowLayoutPanel flpTabPassword;
  private System.Windows.Forms.Timer timerTimeout;
  private System.Windows.Forms.CheckBox chkCheckXmlSig;
  private System.Windows.Forms.ToolStripButton tsbAbout;
  private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
  private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;

  /// <summary>
  /// Builds every control, nests the four panels in pnlContainer and wires all event handlers;
  /// layout is suspended while properties are set and resumed at the end so the tables lay out
  /// once.
  /// </summary>
  private void InitializeComponent()
  {
   this.components = new System.ComponentModel.Container();
   this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
   this.statusStrip1 = new System.Windows.Forms.StatusStrip();
   this.lblStatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
   this.pnlContainer = new System.Windows.Forms.Panel();
   this.pnlNewPassword = new System.Windows.Forms.Panel();
   this.tlpNewPassword = new System.Windows.Forms.TableLayoutPanel();
   this.flpNewPassword = new System.Windows.Forms.FlowLayoutPanel();
   this.lblNewPasswordInstruction = new System.Windows.Forms.Label();
   this.lblNewPassword = new System.Windows.Forms.Label();
   this.txtNewPassword1 = new System.Windows.Forms.TextBox();
   this.lblNewPassword2 = new System.Windows.Forms.Label();
   this.txtNewPassword2 = new System.Windows.Forms.TextBox();
   this.btnNewPasswordOK = new System.Windows.Forms.Button();
   this.btnNewPasswordCancel = new System.Windows.Forms.Button();
   this.pnlEnterPassword = new System.Windows.Forms.Panel();
   this.tlpEnterPassword = new System.Windows.Forms.TableLayoutPanel();
   this.flpEnterPassword = new System.Windows.Forms.FlowLayoutPanel();
   this.lblEnterPassword = new System.Windows.Forms.Label();
   this.txtEnterPassword = new System.Windows.Forms.TextBox();
   this.chkCheckXmlSig = new System.Windows.Forms.CheckBox();
   this.btnEnterPasswordOK = new System.Windows.Forms.Button();
   this.btnEnterPasswordCancel = new System.Windows.Forms.Button();
   this.pnlDatabase = new System.Windows.Forms.Panel();
   this.tabDatabase = new System.Windows.Forms.TabControl();
   this.tbpAccounts = new System.Windows.Forms.TabPage();
   this.tbpPassword = new System.Windows.Forms.TabPage();
   this.flpTabPassword = new System.Windows.Forms.FlowLayoutPanel();
   this.lblChangePasswordInstruction = new System.Windows.Forms.Label();
   this.lblChangePassword1 = new System.Windows.Forms.Label();
   this.txtChangePassword1 = new System.Windows.Forms.TextBox();
   this.lblChangePassword2 = new System.Windows.Forms.Label();
   this.txtChangePassword2 = new System.Windows.Forms.TextBox();
   this.btnChangePassword = new System.Windows.Forms.Button();
   this.pnlDefault = new System.Windows.Forms.Panel();
   this.tsMain = new System.Windows.Forms.ToolStrip();
   this.tsbNew = new System.Windows.Forms.ToolStripButton();
   this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
   this.tsbOpen = new System.Windows.Forms.ToolStripButton();
   this.tsbSave = new System.Windows.Forms.ToolStripButton();
   this.tsbClose = new System.Windows.Forms.ToolStripButton();
   this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
   this.tsbApply = new System.Windows.Forms.ToolStripButton();
   this.tsbSetDefault = new System.Windows.Forms.ToolStripButton();
   this.tsbAbout = new System.Windows.Forms.ToolStripButton();
   this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
   this.dlgSaveFile = new System.Windows.Forms.SaveFileDialog();
   this.timerTimeout = new System.Windows.Forms.Timer(this.components);
   this.sptDatabase = new PassKeeper.Gui.SplitContainerFix();
   this.tlpAccounts = new System.Windows.Forms.TableLayoutPanel();
   this.tvAccounts = new System.Windows.Forms.TreeView();
   this.btnAccountRemove = new System.Windows.Forms.Button();
   this.btnAccountAdd = new System.Windows.Forms.Button();
   this.lblAccountCount = new System.Windows.Forms.Label();
   this.tlpFields = new System.Windows.Forms.TableLayoutPanel();
   this.lnkUri = new System.Windows.Forms.LinkLabel();
   this.lblName = new System.Windows.Forms.Label();
   this.lblUsername = new System.Windows.Forms.Label();
   this.lblRemarks = new System.Windows.Forms.Label();
   this.lblPassword = new System.Windows.Forms.Label();
   this.lblEmailAddress = new System.Windows.Forms.Label();
   this.txtName = new System.Windows.Forms.TextBox();
   this.txtUri = new System.Windows.Forms.TextBox();
   this.txtUsername = new System.Windows.Forms.TextBox();
   this.txtPassword = new System.Windows.Forms.TextBox();
   this.txtEmailAddress = new System.Windows.Forms.TextBox();
   this.txtSpacer = new System.Windows.Forms.TextBox();
   this.txtRemarks = new System.Windows.Forms.TextBox();
   this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
   this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
   this.tlpMain.SuspendLayout();
   this.statusStrip1.SuspendLayout();
   this.pnlContainer.SuspendLayout();
   this.pnlNewPassword.SuspendLayout();
   this.tlpNewPassword.SuspendLayout();
   this.flpNewPassword.SuspendLayout();
   this.pnlEnterPassword.SuspendLayout();
   this.tlpEnterPassword.SuspendLayout();
   this.flpEnterPassword.SuspendLayout();
   this.pnlDatabase.SuspendLayout();
   this.tabDatabase.SuspendLayout();
   this.tbpAccounts.SuspendLayout();
   this.tbpPassword.SuspendLayout();
   this.flpTabPassword.SuspendLayout();
   this.tsMain.SuspendLayout();
   this.sptDatabase.Panel1.SuspendLayout();
   this.sptDatabase.Panel2.SuspendLayout();
   this.sptDatabase.SuspendLayout();
   this.tlpAccounts.SuspendLayout();
   this.tlpFields.SuspendLayout();
   this.SuspendLayout();
   // 
   // tlpMain
   // 
   this.tlpMain.AutoSize = true;
   this.tlpMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.tlpMain.ColumnCount = 1;
   this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
   this.tlpMain.Controls.Add(this.statusStrip1, 0, 2);
   this.tlpMain.Controls.Add(this.pnlContainer, 0, 1);
   this.tlpMain.Controls.Add(this.tsMain, 0, 0);
   this.tlpMain.Location = new System.Drawing.Point(0, 0);
   this.tlpMain.Name = "tlpMain";
   this.tlpMain.RowCount = 3;
   this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
   this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpMain.Size = new System.Drawing.Size(928, 444);
   this.tlpMain.TabIndex = 9;
   // 
   // statusStrip1
   // 
   this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.lblStatusMessage});
   this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
   this.statusStrip1.Location = new System.Drawing.Point(0, 420);
   this.statusStrip1.Name = "statusStrip1";
   this.statusStrip1.Size = new System.Drawing.Size(928, 24);
   this.statusStrip1.TabIndex = 11;
   this.statusStrip1.Text = "statusStrip1";
   // 
   // lblStatusMessage
   // 
   this.lblStatusMessage.Name = "lblStatusMessage";
   this.lblStatusMessage.Size = new System.Drawing.Size(116, 19);
   this.lblStatusMessage.Text = "Status Message";
   // 
   // pnlContainer
   // 
   this.pnlContainer.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.pnlContainer.Controls.Add(this.pnlNewPassword);
   this.pnlContainer.Controls.Add(this.pnlEnterPassword);
   this.pnlContainer.Controls.Add(this.pnlDatabase);
   this.pnlContainer.Controls.Add(this.pnlDefault);
   this.pnlContainer.Location = new System.Drawing.Point(3, 35);
   this.pnlContainer.Name = "pnlContainer";
   this.pnlContainer.Size = new System.Drawing.Size(922, 382);
   this.pnlContainer.TabIndex = 16;
   // 
   // pnlNewPassword
   // 
   this.pnlNewPassword.Controls.Add(this.tlpNewPassword);
   this.pnlNewPassword.Location = new System.Drawing.Point(9, 147);
   this.pnlNewPassword.Name = "pnlNewPassword";
   this.pnlNewPassword.Size = new System.Drawing.Size(348, 228);
   this.pnlNewPassword.TabIndex = 15;
   this.pnlNewPassword.Visible = false;
   // 
   // tlpNewPassword
   // 
   this.tlpNewPassword.AutoSize = true;
   this.tlpNewPassword.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.tlpNewPassword.ColumnCount = 3;
   this.tlpNewPassword.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpNewPassword.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
   this.tlpNewPassword.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpNewPassword.Controls.Add(this.flpNewPassword, 1, 1);
   this.tlpNewPassword.Dock = System.Windows.Forms.DockStyle.Fill;
   this.tlpNewPassword.Location = new System.Drawing.Point(0, 0);
   this.tlpNewPassword.Margin = new System.Windows.Forms.Padding(0);
   this.tlpNewPassword.Name = "tlpNewPassword";
   this.tlpNewPassword.RowCount = 3;
   this.tlpNewPassword.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpNewPassword.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpNewPassword.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpNewPassword.Size = new System.Drawing.Size(348, 228);
   this.tlpNewPassword.TabIndex = 0;
   // 
   // flpNewPassword
   // 
   this.flpNewPassword.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.flpNewPassword.Controls.Add(this.lblNewPasswordInstruction);
   this.flpNewPassword.Controls.Add(this.lblNewPassword);
   this.flpNewPassword.Controls.Add(this.txtNewPassword1);
   this.flpNewPassword.Controls.Add(this.lblNewPassword2);
   this.flpNewPassword.Controls.Add(this.txtNewPassword2);
   this.flpNewPassword.Controls.Add(this.btnNewPasswordOK);
   this.flpNewPassword.Controls.Add(this.btnNewPasswordCancel);
   this.flpNewPassword.Dock = System.Windows.Forms.DockStyle.Fill;
   this.flpNewPassword.Location = new System.Drawing.Point(43, 16);
   this.flpNewPassword.Margin = new System.Windows.Forms.Padding(0);
   this.flpNewPassword.Name = "flpNewPassword";
   this.flpNewPassword.Padding = new System.Windows.Forms.Padding(3);
   this.flpNewPassword.Size = new System.Drawing.Size(262, 195);
   this.flpNewPassword.TabIndex = 15;
   // 
   // lblNewPasswordInstruction
   // 
   this.lblNewPasswordInstruction.AutoSize = true;
   this.flpNewPassword.SetFlowBreak(this.lblNewPasswordInstruction, true);
   this.lblNewPasswordInstruction.Location = new System.Drawing.Point(3, 3);
   this.lblNewPasswordInstruction.Margin = new System.Windows.Forms.Padding(0, 0, 0, 10);
   this.lblNewPasswordInstruction.Name = "lblNewPasswordInstruction";
   this.lblNewPasswordInstruction.Size = new System.Drawing.Size(81, 13);
   this.lblNewPasswordInstruction.TabIndex = 1;
   this.lblNewPasswordInstruction.Text = "please select ...";
   // 
   // lblNewPassword
   // 
   this.lblNewPassword.AutoSize = true;
   this.flpNewPassword.SetFlowBreak(this.lblNewPassword, true);
   this.lblNewPassword.Location = new System.Drawing.Point(3, 26);
   this.lblNewPassword.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.lblNewPassword.Name = "lblNewPassword";
   this.lblNewPassword.Size = new System.Drawing.Size(56, 13);
   this.lblNewPassword.TabIndex = 2;
   this.lblNewPassword.Text = "Password:";
   // 
   // txtNewPassword1
   // 
   this.flpNewPassword.SetFlowBreak(this.txtNewPassword1, true);
   this.txtNewPassword1.Location = new System.Drawing.Point(3, 51);
   this.txtNewPassword1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.txtNewPassword1.Name = "txtNewPassword1";
   this.txtNewPassword1.Size = new System.Drawing.Size(184, 20);
   this.txtNewPassword1.TabIndex = 3;
   this.txtNewPassword1.UseSystemPasswordChar = true;
   // 
   // lblNewPassword2
   // 
   this.lblNewPassword2.AutoSize = true;
   this.flpNewPassword.SetFlowBreak(this.lblNewPassword2, true);
   this.lblNewPassword2.Location = new System.Drawing.Point(3, 76);
   this.lblNewPassword2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.lblNewPassword2.Name = "lblNewPassword2";
   this.lblNewPassword2.Size = new System.Drawing.Size(94, 13);
   this.lblNewPassword2.TabIndex = 4;
   this.lblNewPassword2.Text = "Confirm Password:";
   // 
   // txtNewPassword2
   // 
   this.flpNewPassword.SetFlowBreak(this.txtNewPassword2, true);
   this.txtNewPassword2.Location = new System.Drawing.Point(3, 94);
   this.txtNewPassword2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.txtNewPassword2.Name = "txtNewPassword2";
   this.txtNewPassword2.Size = new System.Drawing.Size(184, 20);
   this.txtNewPassword2.TabIndex = 5;
   this.txtNewPassword2.UseSystemPasswordChar = true;
   // 
   // btnNewPasswordOK
   // 
   this.btnNewPasswordOK.DialogResult = System.Windows.Forms.DialogResult.OK;
   this.btnNewPasswordOK.Location = new System.Drawing.Point(3, 122);
   this.btnNewPasswordOK.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
   this.btnNewPasswordOK.Name = "btnNewPasswordOK";
   this.btnNewPasswordOK.Size = new System.Drawing.Size(75, 23);
   this.btnNewPasswordOK.TabIndex = 6;
   this.btnNewPasswordOK.Text = "OK";
   this.btnNewPasswordOK.UseVisualStyleBackColor = true;
   this.btnNewPasswordOK.Click += new System.EventHandler(this.btnNewPasswordOK_Click);
   // 
   // btnNewPasswordCancel
   // 
   this.btnNewPasswordCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
   this.btnNewPasswordCancel.Location = new System.Drawing.Point(81, 122);
   this.btnNewPasswordCancel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
   this.btnNewPasswordCancel.Name = "btnNewPasswordCancel";
   this.btnNewPasswordCancel.Size = new System.Drawing.Size(75, 23);
   this.btnNewPasswordCancel.TabIndex = 7;
   this.btnNewPasswordCancel.Text = "Cancel";
   this.btnNewPasswordCancel.UseVisualStyleBackColor = true;
   this.btnNewPasswordCancel.Click += new System.EventHandler(this.btnNewPasswordCancel_Click);
   // 
   // pnlEnterPassword
   // 
   this.pnlEnterPassword.Controls.Add(this.tlpEnterPassword);
   this.pnlEnterPassword.Location = new System.Drawing.Point(9, 19);
   this.pnlEnterPassword.Name = "pnlEnterPassword";
   this.pnlEnterPassword.Size = new System.Drawing.Size(333, 119);
   this.pnlEnterPassword.TabIndex = 14;
   this.pnlEnterPassword.Visible = false;
   // 
   // tlpEnterPassword
   // 
   this.tlpEnterPassword.AutoSize = true;
   this.tlpEnterPassword.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.tlpEnterPassword.ColumnCount = 3;
   this.tlpEnterPassword.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpEnterPassword.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
   this.tlpEnterPassword.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpEnterPassword.Controls.Add(this.flpEnterPassword, 1, 1);
   this.tlpEnterPassword.Dock = System.Windows.Forms.DockStyle.Fill;
   this.tlpEnterPassword.Location = new System.Drawing.Point(0, 0);
   this.tlpEnterPassword.Margin = new System.Windows.Forms.Padding(0);
   this.tlpEnterPassword.Name = "tlpEnterPassword";
   this.tlpEnterPassword.RowCount = 3;
   this.tlpEnterPassword.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpEnterPassword.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpEnterPassword.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpEnterPassword.Size = new System.Drawing.Size(333, 119);
   this.tlpEnterPassword.TabIndex = 0;
   // 
   // flpEnterPassword
   // 
   this.flpEnterPassword.AutoSize = true;
   this.flpEnterPassword.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.flpEnterPassword.Controls.Add(this.lblEnterPassword);
   this.flpEnterPassword.Controls.Add(this.txtEnterPassword);
   this.flpEnterPassword.Controls.Add(this.chkCheckXmlSig);
   this.flpEnterPassword.Controls.Add(this.btnEnterPasswordOK);
   this.flpEnterPassword.Controls.Add(this.btnEnterPasswordCancel);
   this.flpEnterPassword.Dock = System.Windows.Forms.DockStyle.Fill;
   this.flpEnterPassword.Location = new System.Drawing.Point(74, 13);
   this.flpEnterPassword.Margin = new System.Windows.Forms.Padding(0);
   this.flpEnterPassword.Name = "flpEnterPassword";
   this.flpEnterPassword.Size = new System.Drawing.Size(185, 92);
   this.flpEnterPassword.TabIndex = 15;
   // 
   // lblEnterPassword
   // 
   this.lblEnterPassword.AutoSize = true;
   this.flpEnterPassword.SetFlowBreak(this.lblEnterPassword, true);
   this.lblEnterPassword.Location = new System.Drawing.Point(0, 0);
   this.lblEnterPassword.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.lblEnterPassword.Name = "lblEnterPassword";
   this.lblEnterPassword.Size = new System.Drawing.Size(84, 13);
   this.lblEnterPassword.TabIndex = 0;
   this.lblEnterPassword.Text = "Enter Password:";
   // 
   // txtEnterPassword
   // 
   this.flpEnterPassword.SetFlowBreak(this.txtEnterPassword, true);
   this.txtEnterPassword.Location = new System.Drawing.Point(0, 18);
   this.txtEnterPassword.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.txtEnterPassword.Name = "txtEnterPassword";
   this.txtEnterPassword.Size = new System.Drawing.Size(184, 20);
   this.txtEnterPassword.TabIndex = 1;
   this.txtEnterPassword.UseSystemPasswordChar = true;
   // 
   // chkCheckXmlSig
   // 
   this.chkCheckXmlSig.AutoSize = true;
   this.flpEnterPassword.SetFlowBreak(this.chkCheckXmlSig, true);
   this.chkCheckXmlSig.Location = new System.Drawing.Point(3, 46);
   this.chkCheckXmlSig.Name = "chkCheckXmlSig";
   this.chkCheckXmlSig.Size = new System.Drawing.Size(125, 17);
   this.chkCheckXmlSig.TabIndex = 4;
   this.chkCheckXmlSig.Text = "Verify XML Signature";
   this.chkCheckXmlSig.UseVisualStyleBackColor = true;
   // 
   // btnEnterPasswordOK
   // 
   this.btnEnterPasswordOK.DialogResult = System.Windows.Forms.DialogResult.OK;
   this.btnEnterPasswordOK.Location = new System.Drawing.Point(0, 69);
   this.btnEnterPasswordOK.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
   this.btnEnterPasswordOK.Name = "btnEnterPasswordOK";
   this.btnEnterPasswordOK.Size = new System.Drawing.Size(75, 23);
   this.btnEnterPasswordOK.TabIndex = 2;
   this.btnEnterPasswordOK.Text = "OK";
   this.btnEnterPasswordOK.UseVisualStyleBackColor = true;
   this.btnEnterPasswordOK.Click += new System.EventHandler(this.btnEnterPasswordOK_Click);
   // 
   // btnEnterPasswordCancel
   // 
   this.btnEnterPasswordCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
   this.btnEnterPasswordCancel.Location = new System.Drawing.Point(78, 69);
   this.btnEnterPasswordCancel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
   this.btnEnterPasswordCancel.Name = "btnEnterPasswordCancel";
   this.btnEnterPasswordCancel.Size = new System.Drawing.Size(75, 23);
   this.btnEnterPasswordCancel.TabIndex = 3;
   this.btnEnterPasswordCancel.Text = "Cancel";
   this.btnEnterPasswordCancel.UseVisualStyleBackColor = true;
   this.btnEnterPasswordCancel.Click += new System.EventHandler(this.btnEnterPasswordCancel_Click);
   // 
   // pnlDatabase
   // 
   this.pnlDatabase.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.pnlDatabase.Controls.Add(this.tabDatabase);
   this.pnlDatabase.Location = new System.Drawing.Point(378, 12);
   this.pnlDatabase.Name = "pnlDatabase";
   this.pnlDatabase.Size = new System.Drawing.Size(519, 312);
   this.pnlDatabase.TabIndex = 13;
   this.pnlDatabase.Visible = false;
   // 
   // tabDatabase
   // 
   this.tabDatabase.Controls.Add(this.tbpAccounts);
   this.tabDatabase.Controls.Add(this.tbpPassword);
   this.tabDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
   this.tabDatabase.HotTrack = true;
   this.tabDatabase.Location = new System.Drawing.Point(0, 0);
   this.tabDatabase.Name = "tabDatabase";
   this.tabDatabase.SelectedIndex = 0;
   this.tabDatabase.Size = new System.Drawing.Size(519, 312);
   this.tabDatabase.TabIndex = 16;
   // 
   // tbpAccounts
   // 
   this.tbpAccounts.Controls.Add(this.sptDatabase);
   this.tbpAccounts.Location = new System.Drawing.Point(4, 22);
   this.tbpAccounts.Name = "tbpAccounts";
   this.tbpAccounts.Padding = new System.Windows.Forms.Padding(3);
   this.tbpAccounts.Size = new System.Drawing.Size(511, 286);
   this.tbpAccounts.TabIndex = 0;
   this.tbpAccounts.Text = "Accounts";
   this.tbpAccounts.UseVisualStyleBackColor = true;
   // 
   // tbpPassword
   // 
   this.tbpPassword.Controls.Add(this.flpTabPassword);
   this.tbpPassword.Location = new System.Drawing.Point(4, 22);
   this.tbpPassword.Name = "tbpPassword";
   this.tbpPassword.Padding = new System.Windows.Forms.Padding(9);
   this.tbpPassword.Size = new System.Drawing.Size(511, 286);
   this.tbpPassword.TabIndex = 1;
   this.tbpPassword.Text = "Password";
   this.tbpPassword.UseVisualStyleBackColor = true;
   this.tbpPassword.Leave += new System.EventHandler(this.tbpPassword_Leave);
   this.tbpPassword.Enter += new System.EventHandler(this.tbpPassword_Enter);
   // 
   // flpTabPassword
   // 
   this.flpTabPassword.Controls.Add(this.lblChangePasswordInstruction);
   this.flpTabPassword.Controls.Add(this.lblChangePassword1);
   this.flpTabPassword.Controls.Add(this.txtChangePassword1);
   this.flpTabPassword.Controls.Add(this.lblChangePassword2);
   this.flpTabPassword.Controls.Add(this.txtChangePassword2);
   this.flpTabPassword.Controls.Add(this.btnChangePassword);
   this.flpTabPassword.Dock = System.Windows.Forms.DockStyle.Fill;
   this.flpTabPassword.Location = new System.Drawing.Point(9, 9);
   this.flpTabPassword.Name = "flpTabPassword";
   this.flpTabPassword.Size = new System.Drawing.Size(493, 268);
   this.flpTabPassword.TabIndex = 16;
   // 
   // lblChangePasswordInstruction
   // 
   this.lblChangePasswordInstruction.AutoSize = true;
   this.flpTabPassword.SetFlowBreak(this.lblChangePasswordInstruction, true);
   this.lblChangePasswordInstruction.Location = new System.Drawing.Point(0, 0);
   this.lblChangePasswordInstruction.Margin = new System.Windows.Forms.Padding(0, 0, 0, 10);
   this.lblChangePasswordInstruction.Name = "lblChangePasswordInstruction";
   this.lblChangePasswordInstruction.Size = new System.Drawing.Size(93, 13);
   this.lblChangePasswordInstruction.TabIndex = 6;
   this.lblChangePasswordInstruction.Text = "you can change...";
   // 
   // lblChangePassword1
   // 
   this.lblChangePassword1.AutoSize = true;
   this.flpTabPassword.SetFlowBreak(this.lblChangePassword1, true);
   this.lblChangePassword1.Location = new System.Drawing.Point(0, 23);
   this.lblChangePassword1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.lblChangePassword1.Name = "lblChangePassword1";
   this.lblChangePassword1.Size = new System.Drawing.Size(81, 13);
   this.lblChangePassword1.TabIndex = 1;
   this.lblChangePassword1.Text = "New Password:";
   // 
   // txtChangePassword1
   // 
   this.flpTabPassword.SetFlowBreak(this.txtChangePassword1, true);
   this.txtChangePassword1.Location = new System.Drawing.Point(0, 48);
   this.txtChangePassword1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.txtChangePassword1.Name = "txtChangePassword1";
   this.txtChangePassword1.Size = new System.Drawing.Size(185, 20);
   this.txtChangePassword1.TabIndex = 2;
   this.txtChangePassword1.UseSystemPasswordChar = true;
   // 
   // lblChangePassword2
   // 
   this.lblChangePassword2.AutoSize = true;
   this.flpTabPassword.SetFlowBreak(this.lblChangePassword2, true);
   this.lblChangePassword2.Location = new System.Drawing.Point(0, 73);
   this.lblChangePassword2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.lblChangePassword2.Name = "lblChangePassword2";
   this.lblChangePassword2.Size = new System.Drawing.Size(94, 13);
   this.lblChangePassword2.TabIndex = 3;
   this.lblChangePassword2.Text = "Confirm Password:";
   // 
   // txtChangePassword2
   // 
   this.flpTabPassword.SetFlowBreak(this.txtChangePassword2, true);
   this.txtChangePassword2.Location = new System.Drawing.Point(0, 98);
   this.txtChangePassword2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
   this.txtChangePassword2.Name = "txtChangePassword2";
   this.txtChangePassword2.Size = new System.Drawing.Size(185, 20);
   this.txtChangePassword2.TabIndex = 4;
   this.txtChangePassword2.UseSystemPasswordChar = true;
   // 
   // btnChangePassword
   // 
   this.btnChangePassword.Location = new System.Drawing.Point(0, 123);
   this.btnChangePassword.Margin = new System.Windows.Forms.Padding(0);
   this.btnChangePassword.Name = "btnChangePassword";
   this.btnChangePassword.Size = new System.Drawing.Size(75, 23);
   this.btnChangePassword.TabIndex = 5;
   this.btnChangePassword.Text = "Change";
   this.btnChangePassword.UseVisualStyleBackColor = true;
   this.btnChangePassword.Click += new System.EventHandler(this.btnChangePassword_Click);
   // 
   // pnlDefault
   // 
   this.pnlDefault.Location = new System.Drawing.Point(382, 335);
   this.pnlDefault.Name = "pnlDefault";
   this.pnlDefault.Size = new System.Drawing.Size(333, 40);
   this.pnlDefault.TabIndex = 12;
   this.pnlDefault.Visible = false;
   // 
   // tsMain
   // 
   this.tsMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
   this.tsMain.ImageScalingSize = new System.Drawing.Size(72, 72);
   this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.tsbNew,
      this.toolStripSeparator2,
      this.tsbOpen,
      this.tsbSave,
      this.tsbClose,
      this.toolStripSeparator1,
      this.tsbApply,
      this.toolStripSeparator3,
      this.tsbSetDefault,
      this.toolStripSeparator4,
      this.tsbAbout});
   this.tsMain.Location = new System.Drawing.Point(0, 0);
   this.tsMain.Name = "tsMain";
   this.tsMain.Padding = new System.Windows.Forms.Padding(3);
   this.tsMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
   this.tsMain.Size = new System.Drawing.Size(928, 32);
   this.tsMain.Stretch = true;
   this.tsMain.TabIndex = 1;
   this.tsMain.TabStop = true;
   this.tsMain.Text = "toolStrip1";
   // 
   // tsbNew
   // 
   this.tsbNew.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
   this.tsbNew.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
   this.tsbNew.ImageTransparentColor = System.Drawing.Color.Magenta;
   this.tsbNew.Name = "tsbNew";
   this.tsbNew.Size = new System.Drawing.Size(44, 23);
   this.tsbNew.Text = "&New";
   this.tsbNew.TextAlign = System.Drawing.ContentAlignment.TopCenter;
   this.tsbNew.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
   this.tsbNew.ToolTipText = "Open a blank database";
   this.tsbNew.Click += new System.EventHandler(this.tsbNew_Click);
   // 
   // toolStripSeparator2
   // 
   this.toolStripSeparator2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
   this.toolStripSeparator2.Name = "toolStripSeparator2";
   this.toolStripSeparator2.Size = new System.Drawing.Size(6, 26);
   // 
   // tsbOpen
   // 
   this.tsbOpen.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
   this.tsbOpen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
   this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
   this.tsbOpen.Name = "tsbOpen";
   this.tsbOpen.Size = new System.Drawing.Size(66, 23);
   this.tsbOpen.Text = "&Open...";
   this.tsbOpen.TextAlign = System.Drawing.ContentAlignment.TopCenter;
   this.tsbOpen.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
   this.tsbOpen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
   this.tsbOpen.ToolTipText = "Browse for and open a database";
   this.tsbOpen.Click += new System.EventHandler(this.tsbOpen_Click);
   // 
   // tsbSave
   // 
   this.tsbSave.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
   this.tsbSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
   this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
   this.tsbSave.Name = "tsbSave";
   this.tsbSave.Size = new System.Drawing.Size(46, 23);
   this.tsbSave.Text = "&Save";
   this.tsbSave.TextAlign = System.Drawing.ContentAlignment.TopCenter;
   this.tsbSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
   this.tsbSave.ToolTipText = "Apply all the changes and save the current database";
   this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
   // 
   // tsbClose
   // 
   this.tsbClose.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
   this.tsbClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
   this.tsbClose.ImageTransparentColor = System.Drawing.Color.Magenta;
   this.tsbClose.Name = "tsbClose";
   this.tsbClose.Size = new System.Drawing.Size(51, 23);
   this.tsbClose.Text = "&Close";
   this.tsbClose.TextAlign = System.Drawing.ContentAlignment.TopCenter;
   this.tsbClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
   this.tsbClose.ToolTipText = "Close the current database file";
   this.tsbClose.Click += new System.EventHandler(this.tsbClose_Click);
   // 
   // toolStripSeparator1
   // 
   this.toolStripSeparator1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
   this.toolStripSeparator1.Name = "toolStripSeparator1";
   this.toolStripSeparator1.Size = new System.Drawing.Size(6, 26);
   // 
   // tsbApply
   // 
   this.tsbApply.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
   this.tsbApply.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
   this.tsbApply.ImageTransparentColor = System.Drawing.Color.Magenta;
   this.tsbApply.Name = "tsbApply";
   this.tsbApply.Size = new System.Drawing.Size(54, 23);
   this.tsbApply.Text = "&Apply";
   this.tsbApply.TextAlign = System.Drawing.ContentAlignment.TopCenter;
   this.tsbApply.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
   this.tsbApply.ToolTipText = "Apply the changes made to the current account";
   this.tsbApply.Click += new System.EventHandler(this.tsbApply_Click);
   // 
   // tsbSetDefault
   // 
   this.tsbSetDefault.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
   this.tsbSetDefault.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
   this.tsbSetDefault.ImageTransparentColor = System.Drawing.Color.Magenta;
   this.tsbSetDefault.Name = "tsbSetDefault";
   this.tsbSetDefault.Size = new System.Drawing.Size(90, 23);
   this.tsbSetDefault.Text = "Set &Default";
   this.tsbSetDefault.TextAlign = System.Drawing.ContentAlignment.TopCenter;
   this.tsbSetDefault.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
   this.tsbSetDefault.Click += new System.EventHandler(this.tsbSetDefault_Click);
   // 
   // tsbAbout
   // 
   this.tsbAbout.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
   this.tsbAbout.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
   this.tsbAbout.ImageTransparentColor = System.Drawing.Color.Magenta;
   this.tsbAbout.Name = "tsbAbout";
   this.tsbAbout.Size = new System.Drawing.Size(56, 23);
   this.tsbAbout.Text = "&About";
   this.tsbAbout.TextAlign = System.Drawing.ContentAlignment.TopCenter;
   this.tsbAbout.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
   this.tsbAbout.Click += new System.EventHandler(this.tsbAbout_Click);
   // 
   // dlgOpenFile
   // 
   this.dlgOpenFile.AddExtension = false;
   this.dlgOpenFile.DefaultExt = "xml";
   this.dlgOpenFile.Filter = "PassKeeper XML files|*.xml|All files|*";
   // 
   // dlgSaveFile
   // 
   this.dlgSaveFile.DefaultExt = "xml";
   this.dlgSaveFile.Filter = "PassKeeper XML files|*.xml|All files|*";
   // 
   // sptDatabase
   // 
   this.sptDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
   this.sptDatabase.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
   this.sptDatabase.Location = new System.Drawing.Point(3, 3);
   this.sptDatabase.Margin = new System.Windows.Forms.Padding(0);
   this.sptDatabase.Name = "sptDatabase";
   // 
   // sptDatabase.Panel1
   // 
   this.sptDatabase.Panel1.Controls.Add(this.tlpAccounts);
   this.sptDatabase.Panel1MinSize = 200;
   // 
   // sptDatabase.Panel2
   // 
   this.sptDatabase.Panel2.Controls.Add(this.tlpFields);
   this.sptDatabase.Panel2MinSize = 240;
   this.sptDatabase.Size = new System.Drawing.Size(505, 280);
   this.sptDatabase.SplitterDistance = 200;
   this.sptDatabase.TabIndex = 11;
   // 
   // tlpAccounts
   // 
   this.tlpAccounts.AutoSize = true;
   this.tlpAccounts.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.tlpAccounts.ColumnCount = 2;
   this.tlpAccounts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpAccounts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
   this.tlpAccounts.Controls.Add(this.tvAccounts, 0, 1);
   this.tlpAccounts.Controls.Add(this.btnAccountRemove, 1, 2);
   this.tlpAccounts.Controls.Add(this.btnAccountAdd, 0, 2);
   this.tlpAccounts.Controls.Add(this.lblAccountCount, 0, 0);
   this.tlpAccounts.Dock = System.Windows.Forms.DockStyle.Fill;
   this.tlpAccounts.Location = new System.Drawing.Point(0, 0);
   this.tlpAccounts.Name = "tlpAccounts";
   this.tlpAccounts.RowCount = 3;
   this.tlpAccounts.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpAccounts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
   this.tlpAccounts.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpAccounts.Size = new System.Drawing.Size(200, 280);
   this.tlpAccounts.TabIndex = 13;
   // 
   // tvAccounts
   // 
   this.tvAccounts.AllowDrop = true;
   this.tlpAccounts.SetColumnSpan(this.tvAccounts, 2);
   this.tvAccounts.Dock = System.Windows.Forms.DockStyle.Fill;
   this.tvAccounts.HideSelection = false;
   this.tvAccounts.HotTracking = true;
   this.tvAccounts.Location = new System.Drawing.Point(3, 22);
   this.tvAccounts.Name = "tvAccounts";
   this.tvAccounts.Size = new System.Drawing.Size(194, 226);
   this.tvAccounts.TabIndex = 21;
   this.tvAccounts.DragLeave += new System.EventHandler(this.tvAccounts_DragLeave);
   this.tvAccounts.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvAccounts_DragDrop);
   this.tvAccounts.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAccounts_AfterSelect);
   this.tvAccounts.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvAccounts_DragEnter);
   this.tvAccounts.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvAccounts_BeforeSelect);
   this.tvAccounts.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvAccounts_ItemDrag);
   this.tvAccounts.DragOver += new System.Windows.Forms.DragEventHandler(this.tvAccounts_DragOver);
   // 
   // btnAccountRemove
   // 
   this.btnAccountRemove.AutoSize = true;
   this.btnAccountRemove.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.btnAccountRemove.Dock = System.Windows.Forms.DockStyle.Top;
   this.btnAccountRemove.Location = new System.Drawing.Point(103, 254);
   this.btnAccountRemove.Name = "btnAccountRemove";
   this.btnAccountRemove.Size = new System.Drawing.Size(94, 23);
   this.btnAccountRemove.TabIndex = 19;
   this.btnAccountRemove.Text = "Remove";
   this.btnAccountRemove.UseVisualStyleBackColor = true;
   this.btnAccountRemove.Click += new System.EventHandler(this.btnAccountRemove_Click);
   // 
   // btnAccountAdd
   // 
   this.btnAccountAdd.AutoSize = true;
   this.btnAccountAdd.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.btnAccountAdd.Dock = System.Windows.Forms.DockStyle.Top;
   this.btnAccountAdd.Location = new System.Drawing.Point(3, 254);
   this.btnAccountAdd.Name = "btnAccountAdd";
   this.btnAccountAdd.Size = new System.Drawing.Size(94, 23);
   this.btnAccountAdd.TabIndex = 18;
   this.btnAccountAdd.Text = "Add";
   this.btnAccountAdd.UseVisualStyleBackColor = true;
   this.btnAccountAdd.Click += new System.EventHandler(this.btnAccountAdd_Click);
   // 
   // lblAccountCount
   // 
   this.lblAccountCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
   this.lblAccountCount.AutoSize = true;
   this.tlpAccounts.SetColumnSpan(this.lblAccountCount, 2);
   this.lblAccountCount.Location = new System.Drawing.Point(3, 3);
   this.lblAccountCount.Margin = new System.Windows.Forms.Padding(3);
   this.lblAccountCount.Name = "lblAccountCount";
   this.lblAccountCount.Size = new System.Drawing.Size(65, 13);
   this.lblAccountCount.TabIndex = 22;
   this.lblAccountCount.Text = "xx Accounts";
   // 
   // tlpFields
   // 
   this.tlpFields.AutoSize = true;
   this.tlpFields.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.tlpFields.ColumnCount = 2;
   this.tlpFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
   this.tlpFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
   this.tlpFields.Controls.Add(this.lnkUri, 0, 1);
   this.tlpFields.Controls.Add(this.lblName, 0, 0);
   this.tlpFields.Controls.Add(this.lblUsername, 0, 2);
   this.tlpFields.Controls.Add(this.lblRemarks, 0, 5);
   this.tlpFields.Controls.Add(this.lblPassword, 0, 3);
   this.tlpFields.Controls.Add(this.lblEmailAddress, 0, 4);
   this.tlpFields.Controls.Add(this.txtName, 1, 0);
   this.tlpFields.Controls.Add(this.txtUri, 1, 1);
   this.tlpFields.Controls.Add(this.txtUsername, 1, 2);
   this.tlpFields.Controls.Add(this.txtPassword, 1, 3);
   this.tlpFields.Controls.Add(this.txtEmailAddress, 1, 4);
   this.tlpFields.Controls.Add(this.txtSpacer, 1, 5);
   this.tlpFields.Controls.Add(this.txtRemarks, 0, 6);
   this.tlpFields.Dock = System.Windows.Forms.DockStyle.Fill;
   this.tlpFields.Location = new System.Drawing.Point(0, 0);
   this.tlpFields.Name = "tlpFields";
   this.tlpFields.RowCount = 7;
   this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
   this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
   this.tlpFields.Size = new System.Drawing.Size(301, 280);
   this.tlpFields.TabIndex = 12;
   // 
   // lnkUri
   // 
   this.lnkUri.Anchor = System.Windows.Forms.AnchorStyles.Right;
   this.lnkUri.AutoSize = true;
   this.lnkUri.Cursor = System.Windows.Forms.Cursors.Hand;
   this.lnkUri.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
   this.lnkUri.Location = new System.Drawing.Point(47, 32);
   this.lnkUri.Name = "lnkUri";
   this.lnkUri.Size = new System.Drawing.Size(32, 13);
   this.lnkUri.TabIndex = 9;
   this.lnkUri.TabStop = true;
   this.lnkUri.Text = "URL:";
   this.lnkUri.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkURI_LinkClicked);
   // 
   // lblName
   // 
   this.lblName.Anchor = System.Windows.Forms.AnchorStyles.Right;
   this.lblName.AutoSize = true;
   this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
   this.lblName.Location = new System.Drawing.Point(36, 6);
   this.lblName.Name = "lblName";
   this.lblName.Size = new System.Drawing.Size(43, 13);
   this.lblName.TabIndex = 3;
   this.lblName.Text = "Name:";
   // 
   // lblUsername
   // 
   this.lblUsername.Anchor = System.Windows.Forms.AnchorStyles.Right;
   this.lblUsername.AutoSize = true;
   this.lblUsername.Location = new System.Drawing.Point(21, 58);
   this.lblUsername.Name = "lblUsername";
   this.lblUsername.Size = new System.Drawing.Size(58, 13);
   this.lblUsername.TabIndex = 4;
   this.lblUsername.Text = "Username:";
   // 
   // lblRemarks
   // 
   this.lblRemarks.Anchor = System.Windows.Forms.AnchorStyles.Right;
   this.lblRemarks.AutoSize = true;
   this.lblRemarks.Location = new System.Drawing.Point(27, 136);
   this.lblRemarks.Name = "lblRemarks";
   this.lblRemarks.Size = new System.Drawing.Size(52, 13);
   this.lblRemarks.TabIndex = 7;
   this.lblRemarks.Text = "Remarks:";
   // 
   // lblPassword
   // 
   this.lblPassword.Anchor = System.Windows.Forms.AnchorStyles.Right;
   this.lblPassword.AutoSize = true;
   this.lblPassword.Location = new System.Drawing.Point(23, 84);
   this.lblPassword.Name = "lblPassword";
   this.lblPassword.Size = new System.Drawing.Size(56, 13);
   this.lblPassword.TabIndex = 5;
   this.lblPassword.Text = "Password:";
   // 
   // lblEmailAddress
   // 
   this.lblEmailAddress.Anchor = System.Windows.Forms.AnchorStyles.Right;
   this.lblEmailAddress.AutoSize = true;
   this.lblEmailAddress.Location = new System.Drawing.Point(3, 110);
   this.lblEmailAddress.Name = "lblEmailAddress";
   this.lblEmailAddress.Size = new System.Drawing.Size(76, 13);
   this.lblEmailAddress.TabIndex = 6;
   this.lblEmailAddress.Text = "Email Address:";
   // 
   // txtName
   // 
   this.txtName.Dock = System.Windows.Forms.DockStyle.Top;
   this.txtName.ImeMode = System.Windows.Forms.ImeMode.On;
   this.txtName.Location = new System.Drawing.Point(85, 3);
   this.txtName.Name = "txtName";
   this.txtName.Size = new System.Drawing.Size(213, 20);
   this.txtName.TabIndex = 8;
   this.txtName.TextChanged += new System.EventHandler(this.TextFields_TextChanged);
   // 
   // txtUri
   // 
   this.txtUri.Dock = System.Windows.Forms.DockStyle.Top;
   this.txtUri.ImeMode = System.Windows.Forms.ImeMode.On;
   this.txtUri.Location = new System.Drawing.Point(85, 29);
   this.txtUri.Name = "txtUri";
   this.txtUri.Size = new System.Drawing.Size(213, 20);
   this.txtUri.TabIndex = 10;
   this.txtUri.TextChanged += new System.EventHandler(this.TextFields_TextChanged);
   // 
   // txtUsername
   // 
   this.txtUsername.Dock = System.Windows.Forms.DockStyle.Top;
   this.txtUsername.ImeMode = System.Windows.Forms.ImeMode.On;
   this.txtUsername.Location = new System.Drawing.Point(85, 55);
   this.txtUsername.Name = "txtUsername";
   this.txtUsername.Size = new System.Drawing.Size(213, 20);
   this.txtUsername.TabIndex = 11;
   this.txtUsername.TextChanged += new System.EventHandler(this.TextFields_TextChanged);
   // 
   // txtPassword
   // 
   this.txtPassword.Dock = System.Windows.Forms.DockStyle.Top;
   this.txtPassword.ImeMode = System.Windows.Forms.ImeMode.On;
   this.txtPassword.Location = new System.Drawing.Point(85, 81);
   this.txtPassword.Name = "txtPassword";
   this.txtPassword.Size = new System.Drawing.Size(213, 20);
   this.txtPassword.TabIndex = 12;
   this.txtPassword.UseSystemPasswordChar = true;
   this.txtPassword.TextChanged += new System.EventHandler(this.TextFields_TextChanged);
   this.txtPassword.Leave += new System.EventHandler(this.txtPassword_Leave);
   this.txtPassword.Enter += new System.EventHandler(this.txtPassword_Enter);
   // 
   // txtEmailAddress
   // 
   this.txtEmailAddress.Dock = System.Windows.Forms.DockStyle.Top;
   this.txtEmailAddress.ImeMode = System.Windows.Forms.ImeMode.On;
   this.txtEmailAddress.Location = new System.Drawing.Point(85, 107);
   this.txtEmailAddress.Name = "txtEmailAddress";
   this.txtEmailAddress.Size = new System.Drawing.Size(213, 20);
   this.txtEmailAddress.TabIndex = 13;
   this.txtEmailAddress.TextChanged += new System.EventHandler(this.TextFields_TextChanged);
   // 
   // txtSpacer
   // 
   this.txtSpacer.Dock = System.Windows.Forms.DockStyle.Top;
   this.txtSpacer.Enabled = false;
   this.txtSpacer.Location = new System.Drawing.Point(85, 133);
   this.txtSpacer.Name = "txtSpacer";
   this.txtSpacer.ReadOnly = true;
   this.txtSpacer.Size = new System.Drawing.Size(213, 20);
   this.txtSpacer.TabIndex = 14;
   this.txtSpacer.TabStop = false;
   this.txtSpacer.Text = "spacer text box";
   this.txtSpacer.Visible = false;
   // 
   // txtRemarks
   // 
   this.txtRemarks.AcceptsReturn = true;
   this.txtRemarks.AcceptsTab = true;
   this.tlpFields.SetColumnSpan(this.txtRemarks, 2);
   this.txtRemarks.Dock = System.Windows.Forms.DockStyle.Fill;
   this.txtRemarks.ImeMode = System.Windows.Forms.ImeMode.On;
   this.txtRemarks.Location = new System.Drawing.Point(3, 159);
   this.txtRemarks.Multiline = true;
   this.txtRemarks.Name = "txtRemarks";
   this.txtRemarks.ScrollBars = System.Windows.Forms.ScrollBars.Both;
   this.txtRemarks.Size = new System.Drawing.Size(295, 118);
   this.txtRemarks.TabIndex = 15;
   this.txtRemarks.TextChanged += new System.EventHandler(this.TextFields_TextChanged);
   // 
   // toolStripSeparator3
   // 
   this.toolStripSeparator3.Name = "toolStripSeparator3";
   this.toolStripSeparator3.Size = new System.Drawing.Size(6, 26);
   // 
   // toolStripSeparator4
   // 
   this.toolStripSeparator4.Name = "toolStripSeparator4";
   this.toolStripSeparator4.Size = new System.Drawing.Size(6, 26);
   // 
   // Main
   // 
   this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
   this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
   this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
   this.ClientSize = new System.Drawing.Size(953, 540);
   this.Controls.Add(this.tlpMain);
   this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
   this.MinimumSize = new System.Drawing.Size(682, 479);
   this.Name = "Main";
   this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
   this.Text = "PassKeeper";
   this.StyleChanged += new System.EventHandler(this.Main_StyleChanged);
   this.Shown += new System.EventHandler(this.Main_Shown);
   this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
   this.tlpMain.ResumeLayout(false);
   this.tlpMain.PerformLayout();
   this.statusStrip1.ResumeLayout(false);
   this.statusStrip1.PerformLayout();
   this.pnlContainer.ResumeLayout(false);
   this.pnlNewPassword.ResumeLayout(false);
   this.pnlNewPassword.PerformLayout();
   this.tlpNewPassword.ResumeLayout(false);
   this.flpNewPassword.ResumeLayout(false);
   this.flpNewPassword.PerformLayout();
   this.pnlEnterPassword.ResumeLayout(false);
   this.pnlEnterPassword.PerformLayout();
   this.tlpEnterPassword.ResumeLayout(false);
   this.tlpEnterPassword.PerformLayout();
   this.flpEnterPassword.ResumeLayout(false);
   this.flpEnterPassword.PerformLayout();
   this.pnlDatabase.ResumeLayout(false);
   this.tabDatabase.ResumeLayout(false);
   this.tbpAccounts.ResumeLayout(false);
   this.tbpPassword.ResumeLayout(false);
   this.flpTabPassword.ResumeLayout(false);
   this.flpTabPassword.PerformLayout();
   this.tsMain.ResumeLayout(false);
   this.tsMain.PerformLayout();
   this.sptDatabase.Panel1.ResumeLayout(false);
   this.sptDatabase.Panel1.PerformLayout();
   this.sptDatabase.Panel2.ResumeLayout(false);
   this.sptDatabase.Panel2.PerformLayout();
   this.sptDatabase.ResumeLayout(false);
   this.tlpAccounts.ResumeLayout(false);
   this.tlpAccounts.PerformLayout();
   this.tlpFields.ResumeLayout(false);
   this.tlpFields.PerformLayout();
   this.ResumeLayout(false);
   this.PerformLayout();

  }
  #endregion

  /// <summary>
  /// Orders tree nodes by their Text using the current culture; installed as the TreeViewNodeSorter
  /// so sibling accounts appear alphabetically and tvAccounts.Sort() can re-sort after a rename.
  /// </summary>
  private class AccountSorter : IComparer
  {
   public AccountSorter() {}
   
   public int Compare(Object x, Object y)
   {
    // The casts throw InvalidCastException if anything other than a TreeNode is compared.
    TreeNode node1 = (TreeNode)x;
    TreeNode node2 = (TreeNode)y;

    return StringComparer.CurrentCulture.Compare(node1.Text, node2.Text);
   }
  }

  /// <summary>
  /// True while the text fields hold edits not yet copied into the selected Account; changed only
  /// through SetAccountChanged, apart from the reset in CloseDatabase.
  /// </summary>
  private bool _isCurAccountChanged;
  /// <summary>
  /// True when the in-memory database differs from the file on disk; drives the Save button
  /// together with the account flag.
  /// </summary>
  private bool _isCurDatabaseChanged;
  /// <summary>
  /// Set around code that writes the text fields, so TextFields_TextChanged does not mistake those
  /// writes for user edits.
  /// </summary>
  private bool _disableTextChanged;
  /// <summary>
  /// Null for a new database that has never been saved, which makes SaveDatabase ask for a
  /// location; Open sets it before the password has been checked.
  /// </summary>
  private string _curFullPath;
  private Database _curDatabase;
  /// <summary>
  /// Node whose account the fields currently show; AfterSelect compares against it to skip
  /// redisplaying the same node.
  /// </summary>
  private TreeNode _prevNode;
  /// <summary>
  /// Total accounts at every depth of the tree, kept current by deltas passed to
  /// UpdateAccountCount.
  /// </summary>
  private int _accountCount;

  /// <summary>
  /// Each toolbar button has its own bit so sets of buttons can be OR-ed together; All is
  /// 1+2+4+8+16+32 = 63.
  /// </summary>
  [Flags]
  private enum Buttons
  {
   New = 1,
   Open = 2,
   Save = 4,
   Close = 8,
   Apply = 16,
   SetDefault = 32,
   None = 0,
   All = 63
  }

  /// <summary>
  /// Stage of the UI; set only by ShowPanel(panel, phase) and checked by handlers before they act.
  /// </summary>
  private enum Phase
  {
   Default,
   EnterPassword,
   NewPassword,
   DatabaseOpened
  }

  private enum Panels
  {
   Default,
   EnterPassword,
   NewPassword,
   Database
  }

  private Phase _curPhase;
  /// <summary>
  /// Panel most recently shown, hidden by the next ShowPanel call.
  /// </summary>
  private Panel _prevPanelObject;
  private PassKeeper.Properties.Settings _settings;
  /// <summary>
  /// Makes LoadControlSettings run only on the first StyleChanged event.
  /// </summary>
  private bool _settingsLoaded;
  /// <summary>
  /// Makes the startup work in Main_Shown run only once.
  /// </summary>
  private bool _isFirstShown;

  /// <summary>
  /// Order matters here: controls must exist and _curPhase must be Default before CloseDatabase
  /// runs, so that it skips the save prompt, resets the state and shows the default panel with only
  /// New and Open enabled.
  /// </summary>
  public Main()
  {
   InitializeComponent();

   _settings = PassKeeper.Properties.Settings.Default;
   _isFirstShown = true;
   _settingsLoaded = false;
   _curPhase = Phase.Default;

   tlpMain.Dock = DockStyle.Fill;
   pnlContainer.Dock = DockStyle.Fill;
   // Panel1 holds the account tree, so the tree keeps its width and the field area takes all
   // resizing.
   sptDatabase.FixedPanel = FixedPanel.Panel1;
   tvAccounts.TreeViewNodeSorter = new AccountSorter();

   this.Text = Util.GetResourceString("Application_Name");
   this.Icon = Resources.PassKeeper;

   LoadToolStripImage(tsbNew, "ImageNew");
   LoadToolStripImage(tsbOpen, "ImageOpen");
   LoadToolStripImage(tsbApply, "ImageApply");
   LoadToolStripImage(tsbClose, "ImageClose");
   LoadToolStripImage(tsbSetDefault, "ImageDefault");
   LoadToolStripImage(tsbSave, "ImageSave");
   LoadToolStripImage(tsbAbout, "ImageAbout");

   lblChangePasswordInstruction.Text = Util.FormatResourceString("Label_Change_Password", Util.Format(5), Util.Format(20));
   lblNewPasswordInstruction.Text = Util.FormatResourceString("Label_Select_New_Password", Util.Format(5), Util.Format(20));

   CloseDatabase();
  }

  /// <summary>
  /// The resource is expected to be a byte array holding image data; any other resource type makes
  /// the cast throw.
  /// </summary>
  private void LoadToolStripImage(ToolStripButton btn, string id)
  {
   MemoryStream ms = new MemoryStream((byte[])Resources.ResourceManager.GetObject(id));
   btn.Image = new Bitmap(ms);
   ms.Dispose();
  }

  ~Main()
  {
   Dispose(_curDatabase);
   _curDatabase = null;
   _prevNode = null;
   _prevPanelObject = null;
  }

  /// <summary>
  /// Disposes only objects that implement IDisposable; a null argument does nothing because the
  /// as-cast yields null.
  /// </summary>
  private void Dispose(object obj)
  {
   IDisposable idobj = obj as IDisposable;
   if (idobj != null) idobj.Dispose();
  }

  /// <summary>
  /// GetCommandLineArgs puts the executable at index 0, so args[1] is the first user argument. A
  /// file named there wins over the saved default; an empty default opens nothing, and a missing
  /// default file only shows an error. Open does not read the file; it only shows the password
  /// panel.
  /// </summary>
  private void Main_Shown(object sender, EventArgs e)
  {
   if (_isFirstShown)
   {
    _isFirstShown = false;

    this.WindowState = _settings.MainWindowMaximized ? FormWindowState.Maximized : FormWindowState.Normal;

    string[] args = Environment.GetCommandLineArgs();

    if (args != null && args.Length > 1 && File.Exists(args[1]))
    {
     Open(args[1]);
    }
    else
    {
     string path = _settings.DefaultDatabaseFullPath;
     if (String.IsNullOrEmpty(path)) return;
   
     if (File.Exists(path))
     {
      Open(path);
     }
     else
     {
      ShowErrorMessage(Util.FormatResourceString("File_Not_Found", path));
     }
    }
   }
  }

  private void Main_StyleChanged(object sender, EventArgs e)
  {
   Util.SetFont(this);

   // Bold font for some labels
   Font newFont = new Font(lblName.Font, FontStyle.Bold);
   lblName.Font = lnkUri.Font = lblUsername.Font = lblPassword.Font = lblEmailAddress.Font = lblRemarks.Font = newFont;

   // Sets the minimum width to the toolbar's preferred width plus the window frame (Size minus
   // ClientSize), so every button stays visible; e.g. a 600-pixel toolbar and a 16-pixel frame
   // give 616. The height is left unchanged.
   this.MinimumSize = new Size(tsMain.PreferredSize.Width + (this.Size.Width - this.ClientSize.Width), this.MinimumSize.Height);

   // Settings are loaded here rather than in the constructor, once the font has been applied by
   // Util.SetFont.
   if (!_settingsLoaded)
   {
    LoadControlSettings();
    _settingsLoaded = true;
   }
  }

  /// <summary>
  /// CheckForChanges returns false when the user wanted to save but applying or saving failed, and
  /// then the close is cancelled. Window settings are stored only when the form really closes;
  /// RestoreBounds gives the normal-size bounds even when the window is maximized.
  /// </summary>
  private void Main_FormClosing(object sender, FormClosingEventArgs e)
  {
   if (CheckForChanges())
   {
    _settings.MainWindowMaximized = (this.WindowState == FormWindowState.Maximized);
    _settings.MainWindowBounds = this.RestoreBounds;
    _settings.MainWindowSplitterDistance = sptDatabase.SplitterDistance;
    _settings.Save();
    e.Cancel = false;
    return;
   }
   e.Cancel = true;
  }

  /// <summary>
  /// Maps the enum to its panel; any value outside the four members throws.
  /// </summary>
  private Panel GetPanel(Panels panel)
  {
   switch (panel)
   {
   case Panels.Default: return pnlDefault;
   case Panels.Database: return pnlDatabase;
   case Panels.EnterPassword: return pnlEnterPassword;
   case Panels.NewPassword: return pnlNewPassword;
   default:
    throw new Exception("Unknown panel");
   }
  }

  /// <summary>
  /// _curPhase is updated only after the panel switch, so events raised during the switch still see
  /// the previous phase.
  /// </summary>
  private void ShowPanel(Panels panel, Phase newPhase)
  {
   ShowPanel(panel);
   _curPhase = newPhase;
  }

  private void ShowPanel(Panels panel)
  {
   Panel panelObject = GetPanel(panel);
   
   // Enter and Escape shortcuts from the previous panel are cleared; only the two password panels
   // set their own again below.
   this.AcceptButton = null;
   this.CancelButton = null;
   // All four panels share pnlContainer, so the chosen one is docked to fill it and brought to the
   // front.
   panelObject.Dock = DockStyle.Fill;
   panelObject.Margin = new Padding(0);
   panelObject.BringToFront();
   panelObject.Visible = true;
   
   if (panel == Panels.NewPassword)
   {
    txtNewPassword1.Text = String.Empty;
    txtNewPassword2.Text = String.Empty;
    txtNewPassword1.MaxLength = 20;
    txtNewPassword2.MaxLength = 20;
   }
   
   if (_prevPanelObject != null) _prevPanelObject.Visible = false;
   _prevPanelObject = panelObject;

   // Save and Apply are never turned on here; after the reset they stay off until
   // SetAccountChanged or SetDatabaseChanged enables them.
   Buttons buttons = Buttons.None;

   switch (panel)
   {
   case Panels.Database:
    tabDatabase.SelectedTab = tbpAccounts;
    txtName.Focus();
    
    buttons = Buttons.New | Buttons.Open | Buttons.Close | Buttons.SetDefault;
    break;

   case Panels.EnterPassword:
    // Signature checking is re-ticked every time the password panel appears, so an earlier untick
    // does not carry over to the next file.
    chkCheckXmlSig.Checked = true;
    txtEnterPassword.Focus();
    this.AcceptButton = btnEnterPasswordOK;
    this.CancelButton = btnEnterPasswordCancel;
    
    buttons = Buttons.New | Buttons.Open | Buttons.Close;
    break;

   case Panels.NewPassword:
    txtNewPassword1.Focus();
    this.AcceptButton = btnNewPasswordOK;
    this.CancelButton = btnNewPasswordCancel;
    
    buttons = Buttons.Open;
    break;

   case Panels.Default:
    buttons = Buttons.New | Buttons.Open;
    break;
   }

   EnableButtons(Buttons.All, false);
   EnableButtons(buttons, true);
  }

  /// <summary>
  /// Throws on null; otherwise the result comes from matching against the validator held in
  /// Settings.
  /// </summary>
  private bool IsValidDatabasePassword(string password)
  {
   if (password == null) throw new ArgumentNullException("password");
   return PassKeeper.Properties.Settings.DatabasePasswordValidator.IsMatch(password);
  }

  /// <summary>
  /// Accepts only absolute URIs: a bare host name with no scheme makes the Uri constructor throw,
  /// the empty catch swallows it and the method returns false with uriObj null.
  /// </summary>
  private bool TryCreateUri(string uri, out Uri uriObj)
  {
   if (uri == null) throw new ArgumentNullException("uri");

   uriObj = null;

   try
   {
    uriObj = new Uri(uri, UriKind.Absolute);
   }
   catch
   {
   }

   return (uriObj != null);
  }

  /// <summary>
  /// Apply follows the flag. Save is turned on by any account change, but turned off only when the
  /// database has no unsaved changes either.
  /// </summary>
  private void SetAccountChanged(bool changed)
  {
   EnableButtons(Buttons.Apply, changed);

   if (changed)
   {
    EnableButtons(Buttons.Save, true);
   }
   else if (!changed && !_isCurDatabaseChanged)
   {
    EnableButtons(Buttons.Save, false);
   }

   _isCurAccountChanged = changed;
  }

  /// <summary>
  /// Save follows this flag directly, so callers clearing both flags call SetAccountChanged first
  /// and this one last.
  /// </summary>
  private void SetDatabaseChanged(bool changed)
  {
   EnableButtons(Buttons.Save, changed);
   _isCurDatabaseChanged = changed;
  }

  /// <summary>
  /// Returns true at once when nothing is pending. The name, URI and email are trimmed and written
  /// back under _disableTextChanged so the write does not re-mark the account as changed; username,
  /// password and remarks are stored as typed. Each failed check focuses the offending field and
  /// returns false with the pending flag still set.
  /// </summary>
  private bool ApplyAccountChanges()
  {
   if (!_isCurAccountChanged) return true;

   string name = txtName.Text;
   string uri = txtUri.Text;
   string username = txtUsername.Text;
   string password = txtPassword.Text;
   string emailAddress = txtEmailAddress.Text;
   string remarks = txtRemarks.Text;
   Uri uriObject = null;
   
   name = name.Trim();
   uri = uri.Trim();
   emailAddress = emailAddress.Trim();

   _disableTextChanged = true;

   txtName.Text = name;
   txtUri.Text = uri;
   txtEmailAddress.Text = emailAddress;

   _disableTextChanged = false;

   // Sanity check
   
   if (String.IsNullOrEmpty(name))
   {
    ShowInfoMessage(Util.GetResourceString("Enter_A_Name"));
    txtName.SelectAll();
    txtName.Focus();
    return false;
   }
   
   // A node must be selected: the fields are read-only when none is, so the pending flag cannot be
   // set without a selection.
   TreeNode node = tvAccounts.SelectedNode;
   Account account = (Account)node.Tag;
   string oldName = account.Name;
   AccountCollection parent = (AccountCollection)account.Parent;
   // The collection's own name comparer decides whether this counts as a rename; if it treats both
   // names as equal, no duplicate check or rename happens.
   bool changeName = !AccountCollection.NameEqualityComparer.Equals(name, oldName);
   
   if (changeName && parent.Contains(name))
   {
    ShowInfoMessage(Util.FormatResourceString("Account_Already_Exists", name));
    txtName.SelectAll();
    txtName.Focus();
    return false;
   }
   
   // An empty URI skips validation and leaves uriObject null, which clears the account's stored
   // Uri below.
   if (uri.Length > 0 && !TryCreateUri(uri, out uriObject))
   {
    ShowInfoMessage(Util.GetResourceString("Invalid_Uri"));
    txtUri.SelectAll();
    txtUri.Focus();
    return false;
   }
   
   // Apply changes.
   
   SetAccountChanged(false);
   // Clearing the account flag before setting the database flag leaves Save enabled and Apply
   // disabled.
   SetDatabaseChanged(true);

   if (changeName)
   {
    account.Name = name;
    node.Text = name;
    // The sorter orders by Text, so the node must be renamed before Sort; reselecting it
    // afterwards keeps it selected, and the cleared flag lets BeforeSelect pass.
    tvAccounts.Sort();
   }

   account.Uri = uriObject;
   account.Username = username;
   account.Password = password;
   account.EmailAddress = emailAddress;
   account.Remarks = remarks;

   tvAccounts.SelectedNode = node;
 
   return true;
  }

  /// <summary>
  /// Returns false only when the user chose to apply and validation failed, which blocks the
  /// caller. Choosing No drops the pending flag without reloading the fields.
  /// </summary>
  private bool CheckForAccountChanges()
  {
   if (!_isCurAccountChanged) return true;

   if (Ask(Util.GetResourceString("Want_Apply_Account_Changes")))
   {
    return ApplyAccountChanges();
   }
   SetAccountChanged(false);
   return true;
  }

  /// <summary>
  /// Returns false when the save dialog is cancelled, the save throws or the backup copy fails; in
  /// each case the changed flags stay set and Save stays enabled. After a good save the file is
  /// copied over any older backup at the same path plus ".bak", e.g. keys.xml gives keys.xml.bak.
  /// </summary>
  private bool SaveDatabase()
  {
   if (_curFullPath == null)
   {
    _curFullPath = BrowseForSave();
    if (_curFullPath == null) return false;
   }
   
   try
   {
    _curDatabase.Save(_curFullPath);
   }
   catch (Exception e)
   {
    ExceptionBox.Show(this, Util.GetResourceString("Database_Not_Saved"), e);
    return false;
   }

   string backupFile = _curFullPath + ".bak";

   try
   {
    File.Copy(_curFullPath, backupFile, true);
   }
   catch (Exception e)
   {
    ExceptionBox.Show(this, Util.FormatResourceString("Database_Not_Backup", backupFile), e);
    return false;
   }

   SetStatusMessage(_curFullPath);
   SetAccountChanged(false);
   SetDatabaseChanged(false);
   
   return true;
  }

  /// <summary>
  /// Returns true when the caller may go on. Pending account edits are offered first, and accepting
  /// them applies and saves; otherwise the user is asked about database-level changes. Every path
  /// that reaches the end clears the database flag.
  /// </summary>
  private bool CheckForChanges()
  {
   if (_isCurAccountChanged)
   {
    if (Ask(Util.GetResourceString("Want_Apply_Account_Changes_And_Save")))
    {
     if (!ApplyAccountChanges()) return false;
     return SaveDatabase();
    }
    else
    {
     SetAccountChanged(false);
    }
   }
   else if (_isCurDatabaseChanged && !_isCurAccountChanged)
   {
    if (Ask(Util.GetResourceString("Want_Save_Database"))) return SaveDatabase();
   }
  
   SetDatabaseChanged(false);
   return true;
  }

  /// <summary>
  /// Each setting is restored in its own try block so a bad value affects only itself; invalid
  /// bounds fall back to centring the window, and a splitter distance of 0 counts as unset.
  /// </summary>
  private void LoadControlSettings()
  {
   try
   {
    Rectangle bounds = _settings.MainWindowBounds;
    this.Bounds = bounds;
   }
   catch
   {
    this.CenterToScreen();
   }

   try
   {
    this.WindowState = _settings.MainWindowMaximized ? FormWindowState.Maximized : FormWindowState.Normal;
   }
   catch
   {
   }

   try
   {
    if (_settings.MainWindowSplitterDistance != 0) sptDatabase.SplitterDistance = _settings.MainWindowSplitterDistance;
   }
   catch
   {
   }
  }

  /// <summary>
  /// Returns null when the dialog is not confirmed with OK.
  /// </summary>
  private string BrowseForSave()
  {
   DialogResult result = dlgSaveFile.ShowDialog(this);
   if (result == DialogResult.OK) return dlgSaveFile.FileName;
   return null;
  }

  private string BrowseForOpen()
  {
   DialogResult result = dlgOpenFile.ShowDialog(this);
   if (result == DialogResult.OK) return dlgOpenFile.FileName;
   return null;
  }

  /// <summary>
  /// Only an opened database can hold changes, so the password panels skip the prompt. Returns
  /// false, with nothing reset, when CheckForChanges refuses; otherwise clears all database state
  /// and returns to the default panel.
  /// </summary>
  private bool CloseDatabase()
  {
   if (_curPhase == Phase.DatabaseOpened)
   {
    if (!CheckForChanges()) return false;
   }
   
   Dispose(_curDatabase);
   _curDatabase = null;
   _curFullPath = null;
   _prevNode = null;
   _isCurAccountChanged = false;
   _isCurDatabaseChanged = false;

   SetStatusMessage(String.Empty);
   ShowPanel(Panels.Default, Phase.Default);
   
   return true;
  }

  /// <summary>
  /// Throws on null. The file is read only after a password is entered, in
  /// btnEnterPasswordOK_Click.
  /// </summary>
  private void Open(string fileName)
  {
   if (fileName == null) throw new ArgumentNullException("fileName");

   _curFullPath = fileName;
   SetStatusMessage(Util.FormatResourceString("Opening_File", fileName));
   txtEnterPassword.Text = String.Empty;
   ShowPanel(Panels.EnterPassword, Phase.EnterPassword);
  }

  /// <summary>
  /// Counts an account and all its descendants; an account with two children, one of which has a
  /// child, gives 1 + 1 + (1 + 1) = 4.
  /// </summary>
  private int GetTotalCount(Account account)
  {
   int subTotal = 1;
   foreach (Account grandChild in account.Accounts)
   {
    subTotal += GetTotalCount(grandChild);
   }
   return subTotal;
  }

  /// <summary>
  /// The plural text is used only above 1, so counts of 0 and 1 both use the singular resource.
  /// </summary>
  private void UpdateAccountCount(int delta)
  {
   _accountCount += delta;

   if (_accountCount > 1)
   {
    lblAccountCount.Text = Util.FormatResourceString("Account_Count_Plural", Util.Format(_accountCount));
   }
   else
   {
    lblAccountCount.Text = Util.FormatResourceString("Account_Count", Util.Format(_accountCount));
   }
  }

  /// <summary>
  /// Recursively adds one node per account, tagging each node with its Account (other handlers cast
  /// Tag back), and returns the number of nodes added at all depths.
  /// </summary>
  private int DisplayAccountCollection(TreeNodeCollection parent, AccountCollection accounts)
  {
   int count = 0;
   TreeNode node;

   foreach (Account child in accounts)
   {
    node = new TreeNode(child.Name);
    node.Tag = child;
    parent.Add(node);
    count += 1 + DisplayAccountCollection(node.Nodes, child.Accounts);
   }

   return count;
  }

  /// <summary>
  /// Displays _prevNode rather than SelectedNode. A null node empties the fields and makes them
  /// read-only, which is what keeps edits from happening with nothing selected; null account values
  /// show as empty text.
  /// </summary>
  private void DisplayCurrentNode()
  {
   _disableTextChanged = true;

   TreeNode node = _prevNode;
   
   if (node == null)
   {
    txtName.Text = String.Empty;
    txtUri.Text = String.Empty;
    txtUsername.Text = String.Empty;
    txtPassword.Text = String.Empty;
    txtEmailAddress.Text = String.Empty;
    txtRemarks.Text = String.Empty;

    txtName.ReadOnly = txtUri.ReadOnly = txtUsername.ReadOnly = txtPassword.ReadOnly = txtEmailAddress.ReadOnly = txtRemarks.ReadOnly = true;
    lnkUri.Enabled = lblName.Enabled = lblUsername.Enabled = lblPassword.Enabled = lblRemarks.Enabled = lblEmailAddress.Enabled = false;
    btnAccountRemove.Enabled = false;
   }
   else
   {
    txtName.ReadOnly = txtUri.ReadOnly = txtUsername.ReadOnly = txtPassword.ReadOnly = txtEmailAddress.ReadOnly = txtRemarks.ReadOnly = false;
    lnkUri.Enabled = lblName.Enabled = lblUsername.Enabled = lblPassword.Enabled = lblRemarks.Enabled = lblEmailAddress.Enabled = true;

    Account account = (Account)node.Tag;
    txtName.Text = account.Name;
    txtUri.Text = (account.Uri != null) ? account.Uri.OriginalString : String.Empty;
    txtUsername.Text = (account.Username != null) ? account.Username : String.Empty;
    txtPassword.Text = (account.Password != null) ? account.Password : String.Empty;
    txtEmailAddress.Text = (account.EmailAddress != null) ? account.EmailAddress : String.Empty;
    txtRemarks.Text = (account.Remarks != null) ? account.Remarks : String.Empty;
   
    btnAccountRemove.Enabled = true;
   }

   _disableTextChanged = false;
  }

  /// <summary>
  /// The phase is still EnterPassword or NewPassword while this runs, so the selection and
  /// text-change handlers return early until the closing ShowPanel sets DatabaseOpened. The account
  /// count is rebuilt from zero, and a null path marks a new, unsaved database in the status bar.
  /// </summary>
  private void DisplayDatabase()
  {
   tvAccounts.SelectedNode = null;
   tvAccounts.Nodes.Clear();

   txtChangePassword1.Text = String.Empty;
   txtChangePassword2.Text = String.Empty;
   txtChangePassword1.MaxLength = 20;
   txtChangePassword2.MaxLength = 20;

   SetAccountChanged(false);
   SetDatabaseChanged(false);
   _accountCount = 0;
   UpdateAccountCount(DisplayAccountCollection(tvAccounts.Nodes, _curDatabase.Accounts));
   
   if (_curFullPath != null)
   {
    SetStatusMessage(_curFullPath);
   }
   else
   {
    SetStatusMessage(Util.GetResourceString("Database_Not_Saved_Yet"));
   }

   tvAccounts.ExpandAll();
   tvAccounts.SelectedNode = null;
   DisplayCurrentNode();

   if (tvAccounts.Nodes.Count > 0) tvAccounts.Nodes[0].EnsureVisible();
   
   ShowPanel(Panels.Database, Phase.DatabaseOpened);
  }

  /// <summary>
  /// A failed load disposes the half-built database and leaves the phase and panel unchanged so the
  /// user can retry. InvalidSignature means a wrong password or an altered file; other signature
  /// failures and parse errors are reported as a corrupted file, and anything else as a file that
  /// cannot be opened.
  /// </summary>
  private void btnEnterPasswordOK_Click(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.EnterPassword) return;

   string password = txtEnterPassword.Text;
   if (String.IsNullOrEmpty(password))
   {
    ShowInfoMessage(Util.GetResourceString("Enter_Password"));
    txtEnterPassword.Focus();
    return;
   }

   if (_curDatabase != null) Dispose(_curDatabase);
   _curDatabase = new Database(password);

   bool success = false;

   try
   {
    _curDatabase.Load(_curFullPath, chkCheckXmlSig.Checked);
    success = true;
   }
   catch (SignatureVerificationException ex)
   {
    if (ex.Reason == SignatureVerificationFailureReason.InvalidSignature)
    {
     ShowErrorMessage(Util.GetResourceString("Invalid_Password_Or_File_Modified"));
    }
    else
    {
     ExceptionBox.Show(this, Util.FormatResourceString("Corrupted_File", _curFullPath), ex);
    }
   }
   catch (ParseException ex)
   {
    ExceptionBox.Show(this, Util.FormatResourceString("Corrupted_File", _curFullPath), ex);
   }
   catch (Exception ex)
   {
    ExceptionBox.Show(this, Util.GetResourceString("Cannot_Open_File"), ex);
   }

   if (!success)
   {
    Dispose(_curDatabase);
    _curDatabase = null;
    return;
   }

   DisplayDatabase();
  }

  /// <summary>
  /// With the phase at EnterPassword, CloseDatabase skips the save prompt and forgets the chosen
  /// path.
  /// </summary>
  private void btnEnterPasswordCancel_Click(object sender, System.EventArgs e)
  {
   if (_curPhase == Phase.EnterPassword) CloseDatabase();
  }

  /// <summary>
  /// Throws on null; callers pass String.Empty to clear the label.
  /// </summary>
  private void SetStatusMessage(string message)
  {
   if (message == null) throw new ArgumentNullException("message");
   lblStatusMessage.Text = message;
  }

  /// <summary>
  /// Returns true for Yes and false for No; any other result from the Yes/No box throws.
  /// </summary>
  private bool Ask(string message, string caption, MessageBoxIcon icon)
  {
   DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, icon);
   if (result != DialogResult.Yes && result != DialogResult.No) throw new Exception("unexpected dialog result");
   return (result == DialogResult.Yes);
  }
  
  private bool Ask(string message, MessageBoxIcon icon)
  {
   return Ask(message, Util.GetResourceString("Prompt_Message_Caption"), icon);
  }

  private bool Ask(string message)
  {
   return Ask(message, MessageBoxIcon.Question);
  }

  /// <summary>
  /// When modeless is true the box is shown without an owner; otherwise it is owned by this form.
  /// </summary>
  private void ShowMessage(string message, string caption, bool modeless, MessageBoxIcon icon)
  {
   if (modeless)
   {
    MessageBox.Show(message, caption, MessageBoxButtons.OK, icon);
   }
   else
   {
    MessageBox.Show(this, message, caption, MessageBoxButtons.OK, icon);
   }
  }

  private void ShowInfoMessage(string message)
  {
   ShowMessage(message, Util.GetResourceString("Application_Name"), false, MessageBoxIcon.Information);
  }

  private void ShowErrorMessage(string message)
  {
   ShowErrorMessage(message, false);
  }

  private void ShowErrorMessage(string message, string caption, bool modeless)
  {
   ShowMessage(message, caption, modeless, MessageBoxIcon.Error);
  }

  private void ShowErrorMessage(string message, bool modeless)
  {
   ShowErrorMessage(message, Util.GetResourceString("Error_Message_Caption"), modeless);
  }

  /// <summary>
  /// The account password is shown in clear text while its box has focus.
  /// </summary>
  private void txtPassword_Enter(object sender, System.EventArgs e)
  {
   txtPassword.UseSystemPasswordChar = false;
  }

  /// <summary>
  /// Masking is restored after a delay of 50 through Timer.SetTimeOut. The Tag works as a pending
  /// marker, so several Leave events before the callback runs schedule only one callback.
  /// </summary>
  private void txtPassword_Leave(object sender, System.EventArgs e)
  {
   if (txtPassword.Tag == null)
   {
    txtPassword.Tag = new object();
    Timer.SetTimeOut(50, delegate()
    {
     txtPassword.UseSystemPasswordChar = true;
     txtPassword.Tag = null;
    });
   }
  }

  /// <summary>
  /// Only user edits to an opened database count; writes made by code are filtered by
  /// _disableTextChanged.
  /// </summary>
  private void TextFields_TextChanged(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;
   if (_disableTextChanged) return;
   SetAccountChanged(true);
  }

  /// <summary>
  /// Cancelling keeps the current node selected when the user chose to apply and the edits failed
  /// validation.
  /// </summary>
  private void tvAccounts_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;

   if (!CheckForAccountChanges())
   {
    e.Cancel = true;
    return;
   }

   e.Cancel = false;
  }

  /// <summary>
  /// Reselecting the same node (e.g. after Sort in ApplyAccountChanges) does not reload the fields;
  /// a null node clears and locks them.
  /// </summary>
  private void tvAccounts_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;
   if (ReferenceEquals(_prevNode, e.Node)) return;
   _prevNode = e.Node;
   DisplayCurrentNode();
  }

  /// <summary>
  /// Uses the text in the box, not the saved Account.Uri. The trimmed text is written back without
  /// marking the account changed. http, https and ftp open directly; file URIs ask with a warning
  /// icon, and any other scheme asks first.
  /// </summary>
  private void lnkURI_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
  {
   string uriString = txtUri.Text;
   uriString = uriString.Trim();
   _disableTextChanged = true;
   txtUri.Text = uriString;
   _disableTextChanged = false;
   
   Uri uri = null;

   if (String.IsNullOrEmpty(uriString) || !TryCreateUri(uriString, out uri))
   {
    ShowInfoMessage(Util.GetResourceString("Invalid_Uri"));
    return;
   }

   if (uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
   || uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
   || uri.Scheme.Equals(Uri.UriSchemeFtp, StringComparison.OrdinalIgnoreCase))
   {
    Util.Browse(uri);
   }
   else if (uri.Scheme.Equals(Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
   {
    if (Ask(Util.GetResourceString("Unsafe_File_Url"), MessageBoxIcon.Warning)) Util.Browse(uri);
   }
   else
   {
    if (Ask(Util.GetResourceString("Unsafe_Url"))) Util.Browse(uri);
   }
  }

  /// <summary>
  /// Pending edits are resolved first. The new account goes under the selected node, or at top
  /// level when nothing is selected. Numbering starts at the total count plus one and increases
  /// until the name is free among the siblings; with 3 accounts it tries 4, then 5 if 4 is taken.
  /// Selecting the new node shows it in the fields.
  /// </summary>
  private void btnAccountAdd_Click(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;

   if (!CheckForAccountChanges()) return;

   AccountCollection accounts = null;
   TreeNodeCollection nodes = null;

   if (tvAccounts.SelectedNode == null)
   {
    accounts = _curDatabase.Accounts;
    nodes = tvAccounts.Nodes;
   }
   else
   {
    accounts = ((Account)tvAccounts.SelectedNode.Tag).Accounts;
    nodes = tvAccounts.SelectedNode.Nodes;
   }

   string name = null;
   int i = _accountCount + 1;
   do
   {
    name = Util.FormatResourceString("New_Account_Name", Util.Format(i));
    i++;
   } while (accounts.Contains(name));

   Account account = _curDatabase.CreateAccount(name);
   accounts.Add(account);

   TreeNode node = new TreeNode(name);
   node.Tag = account;
   nodes.Add(node);
   
   UpdateAccountCount(1);
   SetDatabaseChanged(true);
   tvAccounts.SelectedNode = node;
  }

  /// <summary>
  /// Pending edits are dropped without a prompt. The whole subtree is subtracted from the count
  /// before the account is detached from both the model and the tree.
  /// </summary>
  private void btnAccountRemove_Click(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;
   TreeNode node = tvAccounts.SelectedNode;
   if (node == null) return;
   Account account = (Account)node.Tag;
   if (Ask(Util.FormatResourceString("Remove_Account", account.Name)))
   {
    SetAccountChanged(false);
    SetDatabaseChanged(true);
    UpdateAccountCount(-GetTotalCount(account));
    account.Remove();
    node.Remove();

    // The handler is called directly with a null node so _prevNode is cleared and the fields are
    // emptied and locked.
    if (tvAccounts.Nodes.Count == 0)
    {
     tvAccounts_AfterSelect(tvAccounts, new TreeViewEventArgs(null, TreeViewAction.ByMouse));
    }
   }
  }

  /// <summary>
  /// While the Password tab is active, Enter triggers the Change button.
  /// </summary>
  private void tbpPassword_Enter(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;
   this.AcceptButton = this.btnChangePassword;
  }

  private void tbpPassword_Leave(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;
   this.AcceptButton = null;
  }

  /// <summary>
  /// Both boxes must match exactly (ordinal, case-sensitive) before the validator runs. The new
  /// password is set in memory only, and it reaches disk on the next save because the database is
  /// marked changed.
  /// </summary>
  private void btnChangePassword_Click(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;

   string title = txtChangePassword1.Text;
   string passphrase = txtChangePassword2.Text;

   if (!title.Equals(passphrase, StringComparison.Ordinal))
   {
    ShowInfoMessage(Util.GetResourceString("Passwords_Mismatch"));
    txtChangePassword1.SelectAll();
    txtChangePassword1.Focus();
    return;
   }

   if (!IsValidDatabasePassword(title))
   {
    ShowInfoMessage(Util.GetResourceString("Enter_Password"));
    txtChangePassword1.SelectAll();
    txtChangePassword1.Focus();
    return;
   }

   _curDatabase.SetPassword(title);
   ShowInfoMessage(Util.GetResourceString("Password_Changed"));
   txtChangePassword1.Text = String.Empty;
   txtChangePassword2.Text = String.Empty;
   SetDatabaseChanged(true);
  }

  /// <summary>
  /// Each bit is tested on its own, so any combination can be switched at once. Enabling SetDefault
  /// also picks the Set or Remove wording from IsCurrentFileDefault, while disabling it always
  /// restores the Set wording.
  /// </summary>
  private void EnableButtons(Buttons buttons, bool enable)
  {
   if ((buttons & Buttons.New) == Buttons.New) tsbNew.Enabled = enable;
   if ((buttons & Buttons.Open) == Buttons.Open) tsbOpen.Enabled = enable;
   if ((buttons & Buttons.Close) == Buttons.Close) tsbClose.Enabled = enable;
   if ((buttons & Buttons.Save) == Buttons.Save) tsbSave.Enabled = enable;
   if ((buttons & Buttons.Apply) == Buttons.Apply) tsbApply.Enabled = enable;
   
   if ((buttons & Buttons.SetDefault) == Buttons.SetDefault)
   {
    tsbSetDefault.Enabled = enable;

    if (enable && IsCurrentFileDefault())
    {
     tsbSetDefault.Text = Util.GetResourceString("Remove_Default_Label");
     tsbSetDefault.ToolTipText = Util.GetResourceString("Tooltip_Remove_Default");
    }
    else
    {
     tsbSetDefault.Text = Util.GetResourceString("Set_Default_Label");
     tsbSetDefault.ToolTipText = Util.GetResourceString("Tooltip_Set_Default");
    }
   }
  }

  /// <summary>
  /// Compares the full current path with the stored default, ignoring case; an unsaved database or
  /// a path that cannot be normalized counts as not default.
  /// </summary>
  private bool IsCurrentFileDefault()
  {
   if (String.IsNullOrEmpty(_curFullPath)) return false;

   string defaultPath = _settings.DefaultDatabaseFullPath;
   if (String.IsNullOrEmpty(defaultPath)) return false;

   string curPath = NormalizePath(_curFullPath);
   if (String.IsNullOrEmpty(curPath)) return false;

   return curPath.Equals(defaultPath, StringComparison.InvariantCultureIgnoreCase);
  }

  /// <summary>
  /// The first check clears both changed flags, so CloseDatabase's own check then passes without a
  /// second prompt.
  /// </summary>
  private void tsbNew_Click(object sender, System.EventArgs e)
  {
   if (!CheckForChanges()) return;
   if (!CloseDatabase()) return;
   ShowPanel(Panels.NewPassword, Phase.NewPassword);
  }

  /// <summary>
  /// Cancelling the file dialog leaves the database already closed and the default panel shown.
  /// </summary>
  private void tsbOpen_Click(object sender, System.EventArgs e)
  {
   if (!CloseDatabase()) return;
   string newFile = BrowseForOpen();
   if (newFile == null) return;
   Open(newFile);
  }

  /// <summary>
  /// Pending edits must be valid before the save runs.
  /// </summary>
  private void tsbSave_Click(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;
   if (!ApplyAccountChanges()) return;
   SaveDatabase();
  }

  private void tsbClose_Click(object sender, System.EventArgs e)
  {
   CloseDatabase();
  }

  private void tsbApply_Click(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;
   ApplyAccountChanges();
  }

  /// <summary>
  /// GetFullPath resolves relative paths against the current directory; on failure the
  /// default-setting error is shown and null is returned, which can happen even when only the
  /// button wording is being refreshed.
  /// </summary>
  private string NormalizePath(string path)
  {
   try
   {
    return Path.GetFullPath(path);
   }
   catch (Exception e)
   {
    ExceptionBox.Show(this, Util.GetResourceString("Cannot_Set_Default"), e);
    return null;
   }
  }

  /// <summary>
  /// Works as a toggle: if the current file is already the default, the setting is cleared. A file
  /// never saved has no path to store. After either change, EnableButtons refreshes the button
  /// wording.
  /// </summary>
  private void tsbSetDefault_Click(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.DatabaseOpened) return;

   if (String.IsNullOrEmpty(_curFullPath))
   {
    ShowInfoMessage(Util.GetResourceString("Save_Database_First"));
    return;
   }
   
   if (IsCurrentFileDefault())
   {
    string oldName = _settings.DefaultDatabaseFileName;
    _settings.DefaultDatabaseFileName = "";
    ShowInfoMessage(Util.FormatResourceString("Default_Removed", oldName));
    EnableButtons(Buttons.SetDefault, true);
    return;
   }
   
   const StringComparison comparison = StringComparison.InvariantCultureIgnoreCase;

   string curPath = NormalizePath(_curFullPath);
   string exePath = NormalizePath(Application.ExecutablePath);
   if (curPath == null || exePath == null) return;
   exePath = Path.GetDirectoryName(exePath);

   // Files in the executable's folder are stored by file name only, other files by full path.
   if (String.Equals(Path.GetDirectoryName(curPath), exePath, comparison))
   {
    // E.g. with the executable in D:\App, D:\App\keys.xml is stored as keys.xml, while
    // E:\x\keys.xml is stored in full.
    _settings.DefaultDatabaseFileName = Path.GetFileName(curPath);
   }
   else
   {
    _settings.DefaultDatabaseFileName = curPath;
   }

   ShowInfoMessage(Util.FormatResourceString("Default_Set", _settings.DefaultDatabaseFileName));
   EnableButtons(Buttons.SetDefault, true);
  }

  /// <summary>
  /// Uses the same match and validator checks as changing the password. The resulting database is
  /// empty and, because CloseDatabase cleared the path, the first save asks where to write it.
  /// </summary>
  private void btnNewPasswordOK_Click(object sender, System.EventArgs e)
  {
   if (_curPhase != Phase.NewPassword) return;

   string title = txtNewPassword1.Text;
   string passphrase = txtNewPassword2.Text;

   if (!title.Equals(passphrase, StringComparison.Ordinal))
   {
    ShowInfoMessage(Util.GetResourceString("Passwords_Mismatch"));
    txtNewPassword1.SelectAll();
    txtNewPassword1.Focus();
    return;
   }

   if (!IsValidDatabasePassword(title))
   {
    ShowInfoMessage(Util.GetResourceString("Enter_Password"));
    txtNewPassword1.SelectAll();
    txtNewPassword1.Focus();
    return;
   }

   Dispose(_curDatabase);
   _curDatabase = new Database(title);
   txtNewPassword1.Text = txtNewPassword2.Text = String.Empty;
   DisplayDatabase();
  }

  /// <summary>
  /// CloseDatabase here returns to the default panel without prompting, because no database is
  /// open.
  /// </summary>
  private void btnNewPasswordCancel_Click(object sender, EventArgs e)
  {
   if (_curPhase == Phase.NewPassword) CloseDatabase();
  }

  /// <summary>
  /// tvAccounts.Tag holds an object[2] of the highlighted node (null for the tree background) and
  /// its original colour. With compare set and the same target, it returns false to keep the
  /// existing highlight; otherwise it restores the colour, clears Tag and returns true.
  /// </summary>
  private bool RemoveHighlight(bool compare, TreeNode destNode)
  {
   if (tvAccounts.Tag != null)
   {
    object[] info = (object[])tvAccounts.Tag;
    TreeNode prevDest = (TreeNode)info[0];

    if (compare && ReferenceEquals(prevDest, destNode))
    {
     return false;
    }
    
    if (prevDest != null)
    {
     prevDest.BackColor = (Color)info[1];
    }
    else
    {
     tvAccounts.BackColor = (Color)info[1];
    }
    
    tvAccounts.Tag = null;
   }
   
   return true;
  }

  /// <summary>
  /// Selecting the dragged node runs BeforeSelect, which may prompt about pending edits; if edits
  /// are still pending afterwards, no drag starts.
  /// </summary>
  private void tvAccounts_ItemDrag(object sender, ItemDragEventArgs e)
  {
   tvAccounts.SelectedNode = (TreeNode)e.Item;
   if (_isCurAccountChanged) return;
   
   tvAccounts.Tag = null;
   tvAccounts.DoDragDrop(e.Item, DragDropEffects.Move);
  }

  /// <summary>
  /// Only nodes dragged from this same tree are accepted.
  /// </summary>
  private void tvAccounts_DragEnter(object sender, DragEventArgs e)
  {
   e.Effect = DragDropEffects.None;

   if (e.Data == null) return;
   if (e.Data.GetDataPresent(typeof(TreeNode)) == false) return;
   
   TreeNode srcNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
   if (srcNode == null) return;
   if (!ReferenceEquals(srcNode.TreeView, tvAccounts)) return;
   e.Effect = DragDropEffects.Move;
  }

  /// <summary>
  /// Walks up from node2 and returns true only when node1 is a strict ancestor; a node is not its
  /// own ancestor.
  /// </summary>
  private bool IsAncestor(TreeNode node1, TreeNode node2)
  {
   if (node2 == null || node1 == null) return false;

   for (TreeNode parent = node2.Parent; parent != null; parent = parent.Parent)
   {
    if (ReferenceEquals(parent, node1)) return true;
   }

   return false;
  }

  /// <summary>
  /// Rejects dropping a node on itself or into its own subtree, which would make a cycle, and
  /// rejects a target that already holds an account of the same name. A null target means top
  /// level. Dropping A onto its current parent B is also rejected, because B.Accounts already
  /// contains A's name.
  /// </summary>
  private bool IsSuitableTarget(TreeNode srcNode, TreeNode destNode)
  {
   if (srcNode == null) throw new ArgumentNullException("srcNode");

   if (ReferenceEquals(srcNode, destNode)
   || IsAncestor(srcNode, destNode)
   || !ReferenceEquals(srcNode.TreeView, tvAccounts)) return false;
   
   Account srcAccount = (Account)srcNode.Tag;
   
   if (destNode == null)
   {
    return !(_curDatabase.Accounts.Contains(srcAccount.Name));
   }
   else
   {
    Account destAccount = (Account)destNode.Tag;
    return !(destAccount.Accounts.Contains(srcAccount.Name));
   }
  }

  /// <summary>
  /// TreeView.GetNodeAt matches anywhere on a node's row, so the Bounds check limits hits to the
  /// node label; a drop beside a label returns null, meaning top level.
  /// </summary>
  private TreeNode GetNodeAt(DragEventArgs e)
  {
   Point destP = tvAccounts.PointToClient(new Point(e.X, e.Y));
   TreeNode destNode = tvAccounts.GetNodeAt(destP);
   if (destNode != null && !destNode.Bounds.Contains(destP)) return null;
   return destNode;
  }

  /// <summary>
  /// The node and its account are both detached and then added under the target, keeping the tree
  /// and the model in step.
  /// </summary>
  private void tvAccounts_DragDrop(object sender, DragEventArgs e)
  {
   if (e.Data.GetDataPresent(typeof(TreeNode)))
   {
    TreeNode destNode = GetNodeAt(e);
    TreeNode srcNode = (TreeNode)e.Data.GetData(typeof(TreeNode));

    RemoveHighlight(false, null);

    if (IsSuitableTarget(srcNode, destNode))
    {
     Account srcAccount = (Account)srcNode.Tag;
     
     srcNode.Remove();
     srcAccount.Remove();
     
     if (destNode != null)
     {
      destNode.Nodes.Add(srcNode);
      destNode.Expand();
      Account destAccount = (Account)destNode.Tag;
      destAccount.Accounts.Add(srcAccount);
     }
     else
     {
      tvAccounts.Nodes.Add(srcNode);
      _curDatabase.Accounts.Add(srcAccount);
     }
     
     tvAccounts.SelectedNode = srcNode;
     SetDatabaseChanged(true);
    }
   }
  }

  /// <summary>
  /// Runs repeatedly while dragging: it re-highlights only when the target changes, scrolls the
  /// neighbours into view and expands the target so nested levels can be reached. Without a node
  /// target, the whole tree background is highlighted.
  /// </summary>
  private void tvAccounts_DragOver(object sender, DragEventArgs e)
  {
   if (e.Data.GetDataPresent(typeof(TreeNode)))
   {
    TreeNode destNode = GetNodeAt(e);
    TreeNode srcNode = (TreeNode)e.Data.GetData(typeof(TreeNode));

    if (!RemoveHighlight(true, destNode)) return;

    object[] info = new object[2];

    if (destNode != null)
    {
     info[0] = destNode;
     info[1] = destNode.BackColor;
     destNode.BackColor = SystemColors.ButtonFace;

     if (destNode.NextNode != null)
     {
      destNode.NextNode.EnsureVisible();
     }

     if (destNode.PrevNode != null)
     {
      destNode.PrevNode.EnsureVisible();
     }
     
     destNode.Expand();
    }
    else
    {
     info[0] = null;
     info[1] = tvAccounts.BackColor;
     tvAccounts.BackColor = SystemColors.ButtonFace;
    }

    tvAccounts.Tag = info;

    if (IsSuitableTarget(srcNode, destNode))
    {
     e.Effect = DragDropEffects.Move;
    }
    else
    {
     e.Effect = DragDropEffects.None;
    }
   }
  }

  /// <summary>
  /// Restores any highlight left when the drag leaves the tree.
  /// </summary>
  private void tvAccounts_DragLeave(object sender, System.EventArgs e)
  {
   RemoveHighlight(false, null);
  }

  /// <summary>
  /// Shows a fixed product text in an information box.
  /// </summary>
  private void tsbAbout_Click(object sender, EventArgs e)
  {
   ShowInfoMessage("PassKeeper 1.1.0.0" + "\n" + "Copyright 2008 Jordan Ellery" + "\n\n" + "If you find this program useful, pass it on to your friends!");
  }
 }
}
