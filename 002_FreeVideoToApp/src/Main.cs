/*
 * Runs the main window of a media conversion tool: the user builds a list of input files, picks a
 * preset category and a preset, sets an output folder and starts a batch conversion whose progress
 * is shown in a separate progress form. The constructor calls Init, which loads registry-backed
 * settings; Load then applies culture, layout and theme, and the first Activated pass adds
 * command-line files and may start converting at once. The converter, the progress form and the
 * helper dialogs are built lazily by Get methods and reused afterwards. Converter events are
 * marshalled to the UI thread with Invoke. An extender object receives named notifications through
 * DoAction at most steps.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;

using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.Resources;
using AlnoZa.Utils;
using AlnoZa.AVConverter;
using AlnoZa.PresetEditor;
using AlnoZa.DialogForms;
using AlnoZa.VideoUtils;

namespace FreeVideoToApp
{
	/// <summary>
	/// Main window form; it overrides the base Init, LoadPresets, SetTheme, culture hooks and
	/// prerequisite check, and keeps its state in the private fields declared near the end.
	/// </summary>
	public sealed class Main : DvsMain
	{
		#region Entry point

		/// <summary>
		/// Fields used by the settings and load steps are assigned before InitializeComponent and
		/// Init(true), so the code those steps run can use them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Main() : base()
		{
			// The converter and the tag writer both receive this directory when they are
			// initialized.
			avConvDirectory = Strings.StringLookup.Get(0);

			resManager = new ResourceManager("FreeVideoToApp.Resource1", Assembly.GetExecutingAssembly());

			commonMessageResManager = new ResourceManager(
				ResFileData.CommonMessageResource,
				typeof(CommonData).Assembly);

			audioPlayer = new AudioFilePlayer();

			layoutAdjuster = new LayoutAdjuster();

			// Milliseconds: showTimerInterval is the delay before shootTimer closes the form
			// (HideAndCloseMainForm replaces it), and playInterval is the sleep taken after a
			// progress report of 100.
			showTimerInterval = 1000;
			playInterval = 500;

			// -1 means that no single list item is selected.
			selectedIndex = -1;

			log.Trace(@"Main() - ENTER");

			suppressWndProc = true;

			InitializeComponent();

			eDoubleCombo1.AdjustFont();

			// Init throws InitException when no presets are loaded, so constructing the form can
			// throw.
			Init(true);

			log.Trace(@"Main() - EXIT");
		}

		#endregion

		#region Methods

		//	Init
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Init(bool configurationRequired)
		{
			log.Debug(@"Init() - ENTER");

			// The base Init runs first because the preset collection, the property manager and the
			// controller read below come from it.
			base.Init(configurationRequired);

			Icon = FreeVideoToApp.Properties.Resources.FormIcon;

			Text = controller.PropMan[App_Title_PN];

			// Presets are required; without them construction stops here.
			if (userStandardPresets == null)
				throw new InitException(CommonData.FailedToLoadPresets);

			if (log != null)
			{
				InitSettings();
			}

			log.Debug(@"Init() - EXIT");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitSettings()
		{
			// When no extender object is configured, a DummyExtender stands in, so later DoAction
			// calls need no null checks.
			appExtender = propman.GetCodeObject(@"AppExtender") as IAppExtender;
			if (appExtender == null)
				appExtender = new DummyExtender();

			LoadIcons();

			// Both indices default to 0 and are written back to the registry by SaveTo when the
			// form closes.
			showableProps = new PropsProvider(new RegistryPropsReader(appRegKey));
			showableProps.AddStorableValue(LastPresetIndex_PN, 0);
			showableProps.AddStorableValue(LastCategoryIndex_PN, 0);

			appExtender.Init(log, this, (ILocalizedFormList)locMgr, showableProps, appRegKey);

			// A Tag of true marks the folder text as changed, and eOutputFolder_Leave only creates
			// and stores the folder while Tag is true.
			eOutputFolder.Tag = true;
			// Falls back to the personal profile folder and ensures a trailing backslash, for
			// example "D:\Video" becomes "D:\Video\".
			string lastOutputFolderPath = registry.GetValue(LastOutputFolder_PN, appPersonalProfileDir);
			if (!lastOutputFolderPath.EndsWith(@"\"))
				lastOutputFolderPath += @"\";
			// On a first run with no stored value, the props get the profile folder so that
			// eOutputFolder_Leave has something to revert to.
			if (!registry.IsValueExists(LastOutputFolder_PN))
				showableProps.Set(LastOutputFolder_PN, appPersonalProfileDir);
			eOutputFolder.Text = lastOutputFolderPath;

			// Calling the Leave handler directly validates the loaded path, creates the folder and
			// stores it, just as when the user leaves the box.
			eOutputFolder_Leave(eOutputFolder, new EventArgs());

			showableProps.AddStorableValue(LastOutputFolder_PN, GetCurrentOutputFolderPath());

			// Option defaults: the playlist option is on (1), shutdown after conversion is off
			// (0), and the theme entry starts at the default theme id.
			optionsProps = new PropsProvider(new RegistryPropsReader(appRegKey));
			optionsProps.AddStorableValue(OptionsForm.SaveiTunesPlaylist_PN, (int)1);
			optionsProps.AddStorableValue(OptionsForm.ConvertShutdown_PN, (int)0);
			optionsProps.AddStorableValue(Strings.StringLookup.Get(314), DefaultThemeId);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Main_Load(object sender, EventArgs e)
		{
			log.Debug(@"Main_Load() - ENTER");

			if (log == null)
			{
				MessageBox.Show(@"Failed to create log");
				return;
			}

			// Culture is applied to every registered localizable form before any widths are
			// measured below.
			locMgr.ApplyCultureForAll(null);

			log.Info(@"Main_Load() - notification to extender");
			// The last argument tells the extender whether a visual theme is active, i.e. whether
			// IsThemeActive returned non-zero.
			appExtender.DoAction(
				@"MainFormLoad",
				this,
				null,
				NativeMethods.IsThemeActive() != 0);

			// HACK: to fix too wide name columns in the begining
			fileList.Columns[1].Width = (int)((int)fileList.CreateGraphics().MeasureString("99:99:99.999", fileList.Font).Width * 1.3);
			// The name column takes what is left of the list width minus 4 pixels; for a 420-pixel
			// list and a 91-pixel duration column that gives 325.
			fileList.Columns[0].Width = fileList.Width - fileList.Columns[1].Width - 4;

			// The adjuster is initialized once, and Adjust runs only if that initialization
			// succeeded.
			if (!layoutAdjuster.Initialized)
			{
				layoutAdjuster.Init(this);

				if (layoutAdjuster.Initialized)
				{
					layoutAdjuster.Adjust(themeLoader.IsBorderless, true);
				}
			}

			// The stored theme is tried first and then the default theme; if neither loads,
			// SetTheme is not called here.
			currentTheme = registry.GetValue(CurrentTheme_RN, DefaultThemeId);

			if (availableThemes.Contains(currentTheme) && themeLoader.Load(currentTheme))
			{
				SetTheme(true);
			}
			else if (availableThemes.Contains(DefaultThemeId) && themeLoader.Load(DefaultThemeId))
			{
				SetTheme(true);
			}

			InitCategoryCombo();

			// GetWorkerForm builds the progress form on its first call, so this also creates it
			// during load and hands it to the extender.
			if (GetWorkerForm() != null)
			{
				log.Info(@"Main_Load() - notification about WaiterForm");
				appExtender.DoAction(
					@"Shown4Waiter",
					this,
					GetWorkerForm(),
					null);
			}

			log.Debug(@"Main_Load() - EXIT");
		}

		/// <summary>
		/// Element 0 of the command line is the program path and is skipped; for "app.exe a.avi
		/// b.mkv" the list becomes a.avi, b.mkv.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GetArgs(IList<string> files)
		{
			List<string> args = new List<string>();

			args.InsertRange(0, Environment.GetCommandLineArgs());

			files.Clear();

			for (int i = 1; i < args.Count; i++)
				files.Add(args[i]);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Main_Activated(object sender, EventArgs e)
		{
			// The flag is cleared first, so this block runs only on the first activation of the
			// form.
			if (shouldActionBeMade)
			{
				shouldActionBeMade = false;

				IList<string> commandLineArgs = new List<string>();

				GetArgs(commandLineArgs);

				// Set whenever any argument was given, even if no file exists; Converter_Complete
				// then closes the app when conversion ends.
				isCommandLineProcessing = (commandLineArgs.Count > 0);

				foreach (string s in commandLineArgs)
				{
					// Paths that do not exist are ignored, and AddFileToList failures (duplicate
					// or unreadable file) are swallowed so the remaining arguments still get
					// added.
					if (File.Exists(s))
					{
						try
						{
							AddFileToList(s);
						}
						catch
						{
						}
					}
				}

				if (fileList.Items.Count > 0)
				{
					fileList.Items[fileList.Items.Count - 1].Selected = true;
				}
				
				layoutAdjuster.AdjustColumnWidth();

				// Command-line runs start converting immediately with null sender and event args.
				if (isCommandLineProcessing)
				{
					buttonConvert_Click(null, null);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Main_FormClosing(object sender, FormClosingEventArgs e)
		{
			log.Info(@"Main_FormClosing() - notification about Main form closing to extender");
			appExtender.DoAction(
				@"MainFormClosing",
				null,
				null,
				null);
			
			// Commits any pending output folder edit before the settings are written.
			eOutputFolder_Leave(eOutputFolder, new EventArgs());

			// The current category and preset indices are stored, then every storable value goes
			// to the registry.
			if (showableProps != null)
			{
				showableProps.Set(LastCategoryIndex_PN, eCategoriesCombo.SelectedIndex);
				showableProps.Set(LastPresetIndex_PN, eDoubleCombo1.SelectedIndex);

				showableProps.SaveTo(new RegistryPropsWriter(appRegKey));
			}

			locMgr.WriteCurrentCulture();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IList<Control> GetMainFormControls()
		{
			// The list is built once and cached; BeforeSetCulture and AfterSetCulture hide and
			// show these controls around a culture change, including any the extender adds.
			if (mainFormControls == null)
			{
				mainFormControls = new List<Control>();

				mainFormControls.Add(eOutputFolder);
				mainFormControls.Add(lblCount);

				if (appExtender != null)
				{
					IList<Control> regCntls = appExtender.Get("AddControlsForCultureSetting") as IList<Control>;
					if (regCntls != null)
					{
						foreach (Control cntl in regCntls)
							mainFormControls.Add(cntl);
					}
				}
			}

			return mainFormControls;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IAVConverter GetAVConverter()
		{
			// The converter is created once and its four events are wired to this form; the
			// progress form's Shown event tells the converter it can start sending notifications.
			if (avConverter == null)
			{
				avConverter = new AlnoZa.AVConverter.AVConverter();
				if (avConverter != null)
				{
					avConverter.SetLogger(log);
					// GetTagWriter can return null when the tag writer failed to initialize, and
					// that null is passed on here.
					avConverter.Init(GetTagWriter(), avConvDirectory, false);
					avConverter.ProgressChanged += new EventHandler<ProgressChangedEventArgs>(Converter_ProgressChanged);
					avConverter.Complete += new EventHandler<RunWorkerCompletedEventArgs>(Converter_Complete);
					avConverter.ItemProcessed += new EventHandler<ItemProcessedEventArgs>(Converter_ItemProcessed);
					avConverter.ProceedToNextItem += new EventHandler<EventArgs<int>>(Converter_ProceedToNextItem);

					GetWorkerForm().Shown += new EventHandler(avConverter.ClientIsReadyToReceiveNotifications);
				}
			}

			// The temp path is reset on every call, so it always follows the current output
			// folder.
			avConverter.SetTempPath(GetCurrentOutputFolderPath());

			return avConverter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private FormProgress GetWorkerForm()
		{
			if (workerForm == null)
			{
				// Cancelling from the progress form calls CancelConvertion; registering with
				// locMgr makes the form follow culture changes.
				workerForm = new FormProgress(new FormProgress.StopProgressHandler(this.CancelConvertion), this);
				workerForm.ShowProgressInCaption = false;
				workerForm.Icon = this.Icon;
				locMgr.Add(workerForm);
			}
			return workerForm;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IMediaTagsWriter GetTagWriter()
		{
			// Built once; if Init leaves it uninitialized, this method keeps returning null and
			// does not retry Init.
			if (mediaTagsWriter == null)
			{
				mediaTagsWriter = new AlnoZa.AVConverter.MediaTagsWriter();
				if (mediaTagsWriter != null)
				{
					mediaTagsWriter.Init(avConvDirectory);
					if (mediaTagsWriter.Initialized)
					{
						mediaTagsWriter.SetLogger(log);
					}
				}
			}

			return mediaTagsWriter != null && mediaTagsWriter.Initialized ? mediaTagsWriter : null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IPresetEditor GetPresetEditor()
		{
			// The editor, its handlers and the tooltip are made once, while presetsProps is
			// replaced by a new provider on each call.
			if (presetEditor == null)
			{
				// The editor comes from a configured code object and may be null, in which case
				// btnEditPreset_Click does nothing.
				presetEditor = propman.GetCodeObject(PresetEditor_PN) as IPresetEditor;
				if (presetEditor != null)
				{
					// The editor is hooked to system theme changes and to culture handling like
					// the other child forms.
					systemThemeChangedEvent += new LocalizableForm.SystemThemeChangedHandler(((ILocalizable)presetEditor).OnSystemThemeChanged);

					locMgr.Add((ILocalizable)presetEditor);
					presetEditor.SetIcon(this.Icon);
				}

				tip = new ToolTip(components);
			}

			presetsProps = new PropsProvider(new RegistryPropsReader(appRegKey));

			return presetEditor;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private OptionsForm GetOptionsForm()
		{
			// Built once: culture, theme and update-check events are wired, the extender may
			// customize the form, and the form is registered for localization.
			if (optionsForm == null)
			{
				optionsForm = new OptionsForm(this);
				optionsForm.Icon = this.Icon;
				optionsForm.CultureChanged += new VoidStringDelegate(optionsForm_CultureChanged);
				optionsForm.AppThemeChanged += new VoidStringDelegate(optionsForm_AppThemeChanged);
				optionsForm.CheckUpdatesClicked += new EventHandler<EventArgs>(optionsForm_CheckUpdatesClicked);
				
				log.Info(@"GetOptionsForm() - notification about optionsForm to extender");
				appExtender.DoAction(
					@"CreateOptionsForm",
					optionsForm,
					null,
					null);

				locMgr.Add(optionsForm);
			}
			return optionsForm;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private TagsForm GetTagsEditorForm()
		{
			if (tagsEditorForm == null)
			{
				// tagsProps is created together with the form, only on the first call.
				tagsEditorForm = new TagsForm(log);
				tagsEditorForm.Icon = this.Icon;

				locMgr.Add(tagsEditorForm);

				tagsProps = new PropsProvider(new RegistryPropsReader(appRegKey));
			}
			return tagsEditorForm;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private NameFormatForm GetNameFormatForm()
		{
			if (nameFormatForm == null)
			{
				// Made once; the extension shown in it is updated before each use (AddFileToList,
				// buttonNameFormat_Click).
				nameFormatForm = new NameFormatForm(@"MobileVideo", appRegKey, false);
				nameFormatForm.Icon = this.Icon;

				locMgr.Add(nameFormatForm);
			}

			return nameFormatForm;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnSystemThemeChanged(bool visualStylesEnabled)
		{
			// The base handler runs first, then the preset combo and layout are refreshed;
			// SetTheme(false) reapplies the theme without recreating backgrounds.
			base.OnSystemThemeChanged(visualStylesEnabled);

			eDoubleCombo1.AdjustTheme();
			
			ApplyThemeLayout(true);
			// isSkinned holds the opposite of the base class's visual-styles flag.
			isSkinned = !this.visualStylesEnabled;
			
			SetTheme(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Converter_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// UserState carries a ProgressState whose IsTotal flag says whether Value is overall
			// or per-item progress.
			ProgressState ps = e.UserState as ProgressState;

			// On the converter's thread the progress bars are set straight through progressDlg,
			// and the same event is then re-invoked on the UI thread, where only the window title
			// is updated.
			if (this.InvokeRequired)
			{
				if (ps.IsTotal)
					progressDlg.SetTotalProgress((int)ps.Value);
				else
					progressDlg.SetProgress((int)ps.Value);

				// Sleeps the converter's thread, not the UI thread, for playInterval milliseconds
				// (500 by default) before marshalling.
				if (e.ProgressPercentage == 100)
				{
					// вставляем здесь д/ правильной работы клиентской области диалогового окна
					Thread.Sleep(playInterval);
				}

				this.Invoke(new EventHandler<ProgressChangedEventArgs>(Converter_ProgressChanged), new object[] { sender, e });
			}
			else
			{
				// For total progress the title becomes "<value> % - <title with version>", e.g.
				// "42 % - " followed by the title.
				if (ps.IsTotal)
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendFormat(@"{0} % - {1}", ps.Value, GetAppTitleWithVersion());
					this.Text = sb.ToString();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Converter_ItemProcessed(object sender, ItemProcessedEventArgs e)
		{
			// Invoke is synchronous, so the converter waits until the UI thread has handled the
			// item.
			if (this.InvokeRequired)
			{
				this.Invoke(new EventHandler<ItemProcessedEventArgs>(Converter_ItemProcessed), new object[] { sender, e });
			}
			else
			{
				if (log.IsInfoEnabled)
				{
					log.Info(Strings.StringLookup.Get(994));
				}

				// The extender gets the processed item (e.Index points into convItems) and true
				// when the item failed, i.e. when State is a BasicErrorInfo.
				appExtender.DoAction(
					@"SendFileListEdit",
					null,
					convItems[e.Index],
					!((e.State as BasicErrorInfo) == null));

				BasicErrorInfo state = e.State as BasicErrorInfo;
				if (state != null)
				{
					// Converter_ProceedToNextItem added two lines for this item (its name and an
					// in-progress marker); both are removed and replaced by the name in the error
					// color plus a fresh marker.
					progressDlg.RemoveLastProcessString();
					progressDlg.RemoveLastProcessString();

					StringBuilder str = new StringBuilder(convItems[e.Index].FileName);

					MediaConvertionException excep = state.Exc as MediaConvertionException;
					if (excep != null)
					{
						VideoDefs.DVSConverterError errCode = (VideoDefs.DVSConverterError)excep.Code;
						// Only the invalid preset code adds a reason, giving a line such as
						// "clip.avi; invalid preset".
						if (errCode == VideoDefs.DVSConverterError.INVALID_PRESET)
						{
							str.AppendFormat(@"; {0}", "invalid preset");
						}
					}

					progressDlg.AddProcessString(new ProcessingString(str.ToString(), progressDlg.GetColor(ProgressColorKind.Error)));
					progressDlg.AddProcessString(new ProcessingString(ProcessingString.StringKind.InProgress));
				}

				if (log.IsTraceEnabled)
				{
					log.Trace(@"Converter_ItemProcessed(): Done");
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Converter_ProceedToNextItem(object o, EventArgs<int> e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EventHandler<EventArgs<int>>(Converter_ProceedToNextItem), new object[] { o, e });
			}
			else
			{
				// Drops the trailing in-progress marker, resets item progress to 1 and shows the
				// next file, convItems[e.Value], in the current color followed by a new marker.
				progressDlg.RemoveLastProcessString();

				progressDlg.SetProgress(1);

				progressDlg.AddProcessString(new ProcessingString(convItems[e.Value].FileName, progressDlg.GetColor(ProgressColorKind.Current)));
				progressDlg.AddProcessString(new ProcessingString(ProcessingString.StringKind.InProgress));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Converter_Complete(object sender, RunWorkerCompletedEventArgs e)
		{
			if (log.IsTraceEnabled)
			{
				log.Trace(@"Converter_Complete(): ENTER");
			}

			// Removes the last in-progress marker and clears the percentage from the title.
			progressDlg.RemoveLastProcessString();

			this.Text = GetAppTitleWithVersion();

			// A cancelled run hides and clears the progress form and returns without sound,
			// messages or extender notifications.
			if (e.Cancelled)
			{
				GetWorkerForm().HideAndClear();

				tbOfferShallBeLaunched = false;

				return;
			}

			tbOfferShallBeLaunched = true;

			// вывод сообщения об окончании конвертации
			int errorCount = 0;
			// ErrorInfos holds a non-null entry for each failed item; with 5 items of which 2
			// failed, errorCount is 2.
			foreach (BasicErrorInfo item in GetAVConverter().ErrorInfos)
			{
				if (item != null)
					errorCount++;
			}

			Functions.FinishSound fs;
			StringBuilder textMessage = new StringBuilder();
			if (errorCount > 0)
			{
				fs = Functions.FinishSound.Stopped;
				textMessage.AppendFormat(Strings.StringLookup.Get(1280), errorCount.ToString(), CommonData.FileIsFailed);
				if (log.IsErrorEnabled)
				{
					log.Error(textMessage.ToString());
				}
			}
			else
			{
				fs = Functions.FinishSound.Success;
				textMessage.Append(CommonData.ConversionCompleteSuccessful);
				if (log.IsInfoEnabled)
				{
					log.Info(textMessage.ToString());
				}
			}

			// Play finish sound
			Functions.PlayFinishSound(fs);

			if (log.IsInfoEnabled)
			{
				log.Info(@"Converter_Complete() - notification about conversion complete to extender");
			}
			// The extender receives the current preset's video width and height packed in a Point.
			appExtender.DoAction(
				@"ConversionIsComplete",
				null,
				new Point(CurrentPreset.VideoWidth, CurrentPreset.VideoHeight),
				null);

			if (log.IsInfoEnabled)
			{
				log.Info(@"Converter_Complete() - notification about workerForm complete buttons to extender");
			}
			appExtender.DoAction(
				@"OnConversionComplete",
				this,
				GetCurrentOutputFolderPath(),
				errorCount);

			// With the shutdown option set to 1, the progress form is hidden,
			// Functions.Shoot(false, true) is called and the form closes after 50 ms, skipping the
			// completion view.
			if (optionsProps.Get(OptionsForm.ConvertShutdown_PN, 0) == 1)
			{
				GetWorkerForm().HideAndClear();

				if (log.IsInfoEnabled)
				{
					log.Info(@"Converter_Complete() - notification about shutdown to extender");
				}
				Functions.Shoot(false, true);

				HideAndCloseMainForm(50);

				return;
			}

			// Final status: no errors means success, fewer errors than listed files means partial
			// success, otherwise failure; 2 errors in 5 files is partial and 5 in 5 is failure.
			if (errorCount == 0)
			{
				GetWorkerForm().AddProcessString(new ProcessingString(ProcessingString.StringKind.Success));
			}
			else if (errorCount < fileList.Items.Count)
			{
				GetWorkerForm().AddProcessString(CommonData.SomeFilesWereNotProcessed,
					FormProgress.CommonIcons.Info, GetWorkerForm().GetColor(ProgressColorKind.Current));
			}
			else
			{
				GetWorkerForm().AddProcessString(CommonData.ConversionFailed,
					FormProgress.CommonIcons.Error, GetWorkerForm().GetColor(ProgressColorKind.Error));
			}

			GetWorkerForm().DisplayMode = ProgressDisplayMode.Completed;

			// Runs started from the command line hide the progress form and close the app with no
			// delay.
			if (isCommandLineProcessing)
			{
				GetWorkerForm().HideAndClear();

				if (log.IsTraceEnabled)
				{
					log.Trace(@"Converter_Complete() - ""Close on cmdLine Convert"" option is set. Closing the app");
				}
				
				HideAndCloseMainForm(0);
			}

			if (log.IsTraceEnabled)
			{
				log.Trace(@"Converter_Complete(): EXIT");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HideAndCloseMainForm(int shootInterval)
		{
			// May be called from the converter's thread, so it re-enters itself on the UI thread.
			if (this.InvokeRequired)
			{
				VoidIntDelegate d = new VoidIntDelegate(HideAndCloseMainForm);
				this.Invoke(d, new object[] { shootInterval });
			}
			else
			{
				// shootTimer_Tick adds the timer interval to counter on each tick and closes the
				// form once counter exceeds showTimerInterval; with the default 100 ms interval
				// and a delay of 50, the first tick closes it.
				counter = 0;

				showTimerInterval = shootInterval;
				shootTimer.Enabled = true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FillCategoryCombo()
		{
			// The previous index is kept so that a refill, for example after a culture change,
			// keeps the same category selected.
			int prevIndex = eCategoriesCombo.SelectedIndex;

			eCategoriesCombo.Items.Clear();
			foreach (string s in userStandardPresets.Categories)
			{
				// Shows the localized name when the common resources hold one and the raw category
				// name otherwise.
				string localizedString = commonMessageResManager.GetString(s);
				eCategoriesCombo.Items.Add(string.IsNullOrEmpty(localizedString) ? s : localizedString);
			}

			// On a first fill nothing is selected yet, so the index stored in the registry is
			// used.
			if (prevIndex == -1)
				prevIndex = showableProps.Get<int>(LastCategoryIndex_PN, eCategoriesCombo.SelectedIndex);

			// An index that is out of range or -1 falls back to the default category, which is
			// itself -1 if that name is not in the combo.
			if (prevIndex < eCategoriesCombo.Items.Count && prevIndex != -1)
			{
				eCategoriesCombo.SelectedIndex = prevIndex;
			}
			else
			{
				eCategoriesCombo.SelectedIndex = GetPostPresetCategoryIndex(userStandardPresets.DefaultCategory);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FillFormatCombo(int index)
		{
			// An index past the end of the categories falls back to the first category; -1 leaves
			// the preset combo unchanged.
			if (index >= userStandardPresets.Categories.Count)
				index = 0;

			if (index == -1)
				return;

			// The current preset index is kept if it fits the new list, otherwise the stored
			// index, otherwise 0; for example with 2 presets, a current index of 3 and a stored
			// index of 5, the result is 0.
			int curPresetIndex = eDoubleCombo1.SelectedIndex;

			IList<Preset> list = userStandardPresets.Presets;
			IList<Preset> resList = new List<Preset>();

			string cat = userStandardPresets.Categories[index];

			// Presets are matched to the category by exact string equality.
			foreach (Preset p in list)
			{
				if (p.Category == cat)
					resList.Add(p);
			}

			eDoubleCombo1.SetItems(GuiLib.CreateCustomItemsList(resList));

			if (curPresetIndex < eDoubleCombo1.Items.Count && curPresetIndex != -1)
			{
				eDoubleCombo1.SelectedIndex = curPresetIndex;
			}
			else
			{
				if (eDoubleCombo1.Items.Count > 0)
				{
					int prevPresetIndex = showableProps.Get<int>(LastPresetIndex_PN, 0);
					if (prevPresetIndex != -1 && eDoubleCombo1.Items.Count > prevPresetIndex)
					{
						eDoubleCombo1.SelectedIndex = prevPresetIndex;
					}
					else
					{
						eDoubleCombo1.SelectedIndex = 0;
					}
				}
			}
			eDoubleCombo1.Refresh();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetPostPresetCategoryIndex(string name)
		{
			// The combo holds localized names, so the raw name is translated first; the result is
			// -1 when it is not found.
			string catName = commonMessageResManager.GetString(name);

			if (!string.IsNullOrEmpty(catName))
				name = catName;

			int index = eCategoriesCombo.Items.IndexOf(name);

			return index;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadIcons()
		{
			// Button images come from embedded resources; any failure just leaves the buttons
			// without images.
			try
			{
				buttonMove.Image = new Bitmap((typeof(Main).Assembly.GetManifestResourceStream(@"FreeVideoToApp.Resources.Up.png")));
				buttonMoveDown.Image = new Bitmap((typeof(Main).Assembly.GetManifestResourceStream(@"FreeVideoToApp.Resources.Down.png")));
				btnEditPreset.Image = new Bitmap((typeof(Main).Assembly.GetManifestResourceStream(Strings.StringLookup.Get(1896))));
				buttonOpenOutputDir.Image = new Bitmap((typeof(Main).Assembly.GetManifestResourceStream(Strings.StringLookup.Get(1994))));
			}
			catch
			{
			}

			// The tag edit button is hidden unless the configuration property is a true value.
			if (!FormattingFunctions.IsTrueValue(propman[App_TagsEditingEnabled_EN]))
			{
				buttonEdit.Visible = false;
			}

			// The same filter is later used by fileList_DragDrop to accept dropped files by
			// extension.
			openFileDialog.Filter = GetInputFileFilter();

			if (string.IsNullOrEmpty(openFileDialog.Filter))
			{
				openFileDialog.Filter = VideoDefs.AllVideoFormatsFileDialogFilter;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitCategoryCombo()
		{
			// isSkinned is true when no visual theme is active.
			isSkinned = NativeMethods.IsThemeActive() == 0;

			eCategoriesCombo.Items.Clear();
			foreach (string s in userStandardPresets.Categories)
			{
				string localizedString = commonMessageResManager.GetString(s);
				eCategoriesCombo.Items.Add(string.IsNullOrEmpty(localizedString) ? s : localizedString);
			}

			// The handler is attached before FillCategoryCombo, so selecting the stored category
			// there also fills the preset combo and stores the index.
			eCategoriesCombo.SelectedIndexChanged += new EventHandler(eCategoriesCombo_SelectedIndexChanged);

			FillCategoryCombo();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyThemeLayout(bool adjust)
		{
			// Theme properties can hide the two line labels; they stay visible when no theme is
			// loaded, the property is empty, or it is not a false value.
			if (adjust)
			{
				layoutAdjuster.Adjust(themeLoader.IsBorderless, adjust);
			}

			string showLines = null;
			if (themeLoader.Loaded)
			{
				showLines = themeLoader.GetProperty(Strings.StringLookup.Get(2076));
			}

			label2.Visible = string.IsNullOrEmpty(showLines) || !FormattingFunctions.IsFalseValue(showLines);
			label1.Visible = label2.Visible;

			if (adjust)
			{
				layoutAdjuster.AdjustColumnWidth();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool LoadPresets()
		{
			// Presets are read from a per-user copy in the roaming folder, which is first copied
			// from the default path when missing; a failed copy returns false.
			userStandardPresets = new PresetCollection();

			string profileFileName = GetProfileXmlFileName();
			string userProfilePath = appRoamingDir + Strings.StringLookup.Get(2130) + profileFileName;
			string defaultProfilePath = propman[Strings.StringLookup.Get(2136)] + profileFileName;

			if (!File.Exists(userProfilePath))
			{
				try
				{
					File.Copy(defaultProfilePath, userProfilePath);
				}
				catch
				{
					if (log.IsErrorEnabled)
					{
						log.Error(Strings.StringLookup.Get(2154) + defaultProfilePath + Strings.StringLookup.Get(2198) + userProfilePath + Strings.StringLookup.Get(2206));
					}
					return false;
				}
			}

			try
			{
				userStandardPresets.Load(userProfilePath);
			}
			catch (Exception)
			{
				// On a first load failure the bad user file is moved aside under an indexed backup
				// name and the method calls itself, which copies the default again;
				// presetsFileReset allows only one such retry.
				if (!presetsFileReset)
				{
					presetsFileReset = true;

					string backupPath = Path.GetDirectoryName(userProfilePath) + Strings.StringLookup.Get(2212) +
						Path.GetFileNameWithoutExtension(userProfilePath) + Strings.StringLookup.Get(2218) +
						Path.GetExtension(userProfilePath);
					backupPath = FileUtils.AppendIndexToFileName(backupPath);

					File.Move(userProfilePath, backupPath);

					return LoadPresets();
				}

				return false;
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateButtonsState()
		{
			// Remove needs a selection; with a real extender the edit button is left to the
			// extender, otherwise it follows the remove button.
			buttonRemove.Enabled = fileList.SelectedIndices.Count > 0;

			if (!(appExtender is DummyExtender))
			{
				if (log.IsInfoEnabled)
				{
					log.Info(Strings.StringLookup.Get(2250));
				}
				appExtender.DoAction(
					Strings.StringLookup.Get(2338),
					null,
					null,
					null);
			}
			else
			{
				buttonEdit.Enabled = buttonRemove.Enabled;
			}

			// Convert needs at least one listed file.
			buttonConvert.Enabled = fileList.Items.Count > 0;

			buttonMoveDown.Enabled = fileList.Items.Count > 1 && fileList.SelectedItems.Count == 1;
			buttonMove.Enabled = buttonMoveDown.Enabled;

			// Final rule: both move buttons need a selection in a list of two or more, Down is off
			// when the last item is selected and Up is off when the first is; with 3 items and
			// index 0 selected, Up is off and Down is on.
			buttonMoveDown.Enabled = fileList.SelectedIndices.Count != 0 && fileList.Items.Count > 1;
			foreach (int index in fileList.SelectedIndices)
			{
				if (index == fileList.Items.Count - 1)
					buttonMoveDown.Enabled = false;
			}

			buttonMove.Enabled = fileList.SelectedIndices.Count != 0 && fileList.Items.Count > 1;
			foreach (int index in fileList.SelectedIndices)
			{
				if (index == 0)
					buttonMove.Enabled = false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetCurrentOutputFolderPath()
		{
			// Returns the profile folder when nothing is stored; otherwise the stored path gets a
			// suffix unless the text box text already ends with the looked-up separator.
			if (showableProps == null || string.IsNullOrEmpty(showableProps.GetString(LastOutputFolder_PN)))
				return appPersonalProfileDir;

			return showableProps.GetString(LastOutputFolder_PN) +
				(eOutputFolder.Text.EndsWith(Strings.StringLookup.Get(2376)) ? "" : Strings.StringLookup.Get(2382));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void optionsForm_CultureChanged(string culture)
		{
			if (log.IsTraceEnabled)
			{
				log.Trace(Strings.StringLookup.Get(2388) + culture);
			}

			// The new culture is applied to every registered form and saved, then the extender is
			// told.
			locMgr.ApplyCultureForAll(culture);
			locMgr.WriteCurrentCulture();

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(2454));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(2540),
				this,
				null,
				null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void optionsForm_AppThemeChanged(string theme)
		{
			if (log.IsTraceEnabled)
			{
				log.Trace(Strings.StringLookup.Get(2576) + theme);
			}

			// SetTheme returns early if the load failed, so a failed load leaves the current look
			// unchanged.
			themeLoader.Load(theme);
			SetTheme(true);

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(2648));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(2736),
				this,
				themeLoader,
				null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void optionsForm_CheckUpdatesClicked(object sender, EventArgs e)
		{
			CheckForUpdates(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CancelConvertion()
		{
			// Cancels the converter first and then notifies the extender.
			GetAVConverter().Cancel();

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(2764));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(2860),
				this,
				null,
				null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool CheckForPrerequisites()
		{
			// A missing converter raises ModuleMissingException, so this method only ever returns
			// true.
			bool avConverterAvailable = VideoFunctions.CheckForAVConverter();
			if (!avConverterAvailable)
				throw new ModuleMissingException(Strings.StringLookup.Get(2906));

			return avConverterAvailable;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void BeforeSetCulture()
		{
			// Must be paired with AfterSetCulture, which shows the controls again and resumes
			// layout.
			this.SuspendLayout();

			foreach (Control cntl in GetMainFormControls())
				cntl.Visible = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void AfterSetCulture()
		{
			foreach (Control cntl in GetMainFormControls())
				cntl.Visible = true;

			this.ResumeLayout();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void SetCulture(string culture)
		{
			if (log.IsTraceEnabled)
			{
				log.Trace(Strings.StringLookup.Get(2932) + culture);
			}

			this.Text = GetAppTitleWithVersion();

			// A compact layout is used when there is exactly one category and it equals a
			// looked-up name.
			if (layoutAdjuster.Initialized)
			{
				layoutAdjuster.ApplyCompactLayout(
					userStandardPresets.Categories.Count == 1 &&
					userStandardPresets.Categories[0] == Strings.StringLookup.Get(2970));
			}

			GetWorkerForm().SetCaptionBase(CommonData.ConversionProgress, true);

			// The handler is detached while refilling, so the preset combo is not refilled and the
			// category index is not stored during the culture change.
			eCategoriesCombo.SelectedIndexChanged -= new EventHandler(eCategoriesCombo_SelectedIndexChanged);
			FillCategoryCombo();
			eCategoriesCombo.SelectedIndexChanged += new EventHandler(eCategoriesCombo_SelectedIndexChanged);

			if (layoutAdjuster.Initialized)
			{
				layoutAdjuster.SetBorderlessLayout(themeLoader.IsBorderless);
			}

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(2976));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(3062),
				this,
				null,
				null);

			// Reruns the selection logic so button states refresh through the debounce timer.
			if (fileList.Items.Count > 0)
			{
				fileList_SelectedIndexChanged(fileList, new EventArgs());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void SetTheme(bool createBackgrounds)
		{
			// Nothing happens until a theme is loaded; borderless themes remove the 3D borders of
			// the list and the folder box.
			if (!themeLoader.Loaded)
				return;

			fileList.BorderStyle = themeLoader.IsBorderless ? BorderStyle.None : BorderStyle.Fixed3D;
			eOutputFolder.BorderStyle = themeLoader.IsBorderless ? BorderStyle.None : BorderStyle.Fixed3D;

			if (layoutAdjuster.Initialized)
			{
				layoutAdjuster.Adjust(themeLoader.IsBorderless, true);
			}

			base.SetTheme(createBackgrounds);

			ApplyThemeLayout(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ConvertItems(IList<ConversionItem> items)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug(Strings.StringLookup.Get(3098));
			}

			// Extension checks ignore case; a playlist is saved only when the check, the option
			// value 1, the configuration property and an mp3 or looked-up extension all agree, and
			// any exception leaves it off.
			bool isMp3 = CurrentPreset.Extension.ToLower() == AudioFormat.GetFormatExt(AudioFormat.ID.MP3);

			bool savePlaylist = false;
			try
			{
				savePlaylist = IsITunesInstalled() && optionsProps.GetInt(OptionsForm.SaveiTunesPlaylist_PN) == 1;
			}
			catch
			{
			}

			bool playlistEnabled = false;
			try
			{
				playlistEnabled = FormattingFunctions.IsTrueValue(propman[iTunesPlaylistEnabled_PN]);
			}
			catch
			{
			}

			savePlaylist &= playlistEnabled;
			savePlaylist &= isMp3 || CurrentPreset.Extension.ToLower() == Strings.StringLookup.Get(3128);

			// progressDlg is the same object as the progress form; converter event handlers rely
			// on it being set here before Convert starts.
			progressDlg = GetWorkerForm();
			progressDlg.SetProgress(1);
			progressDlg.SetTotalProgress(1);

			Preset preset = CurrentPreset;

			if (log.IsInfoEnabled)
			{
				log.Info(string.Format(Strings.StringLookup.Get(3140), preset.Name, preset.Description));
			}

			GetAVConverter().Convert(items, preset, savePlaylist);

			if (log.IsDebugEnabled)
			{
				log.Debug(Strings.StringLookup.Get(3178));
			}
		}

		/// <summary>
		/// Null when no preset is selected; each combo item is a CustomListItem that wraps a
		/// Preset.
		/// </summary>
		private Preset CurrentPreset
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (eDoubleCombo1.SelectedItem == null)
					return null;

				return (eDoubleCombo1.SelectedItem as CustomListItem<CustomListItemRow>).Object as Preset;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ConversionItem SetOutputFileName(ConversionItem item)
		{
			// Output path is the current folder plus a name-safe version of the name the
			// name-format form builds from the input's base name; the item is changed in place and
			// returned.
			item.OutFileName = Path.Combine(
				GetCurrentOutputFolderPath(),
				FileUtils.MakeSafeName(GetNameFormatForm().MakeName(Path.GetFileNameWithoutExtension(item.FileName), true)));

			return item;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ConversionItem PrepareConversionItem(int index, string extension, bool selectedOnly, List<string> addedNames)
		{
			ConversionItem item;
			// index counts within the selected items or within all items, according to
			// selectedOnly.
			if (selectedOnly)
				item = (ConversionItem)fileList.SelectedItems[index].Tag;
			else
				item = (ConversionItem)fileList.Items[index].Tag;

			SetOutputFileName(item);

			// The extension is forced to the preset's, compared without regard to case.
			if (Path.GetExtension(item.OutFileName).ToLower() != extension.ToLower())
				item.OutFileName = Path.ChangeExtension(item.OutFileName, extension);

			// An existing file on disk gets an index appended to its name.
			if (File.Exists(item.OutFileName))
				item.OutFileName = FileUtils.AppendIndexToFileName(item.OutFileName);

			string name = Path.GetFileNameWithoutExtension(item.OutFileName);
			// Two inputs with the same base name, e.g. a\clip.avi and b\clip.mkv, would produce
			// the same output, so a later one gets an index appended and the path is rebuilt.
			if (addedNames.Contains(name))
			{
				item.OutFileName = Path.GetDirectoryName(item.OutFileName) + Strings.StringLookup.Get(3208) +
					FileUtils.AppendIndexToFileName(name) + Path.GetExtension(item.OutFileName);
			}

			return item;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateSelectedItems(IList<ConversionItem> items)
		{
			// items must be in the same order and count as SelectedItems, as
			// GetConversionItems(true) returns them.
			for (int i = 0; i < fileList.SelectedItems.Count; i++)
				fileList.SelectedItems[i].Tag = items[i];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IList<ConversionItem> GetConversionItems(bool selectedOnly)
		{
			List<ConversionItem> items = new List<ConversionItem>();
			Preset preset = CurrentPreset;
			List<string> addedNames = new List<string>();

			// A preset must be selected, since its extension is read; addedNames grows after each
			// item so later items see the earlier output names.
			if (selectedOnly)
			{
				for (int i = 0; i < fileList.SelectedItems.Count; i++)
				{
					items.Add(PrepareConversionItem(i, preset.Extension, selectedOnly, addedNames));
					addedNames.Add(Path.GetFileNameWithoutExtension(items[i].OutFileName));
				}
			}
			else
			{
				for (int i = 0; i < fileList.Items.Count; i++)
				{
					items.Add(PrepareConversionItem(i, preset.Extension, selectedOnly, addedNames));
					addedNames.Add(Path.GetFileNameWithoutExtension(items[i].OutFileName));
				}
			}

			return items;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddFileToList(string fileName)
		{
			// Duplicates are detected by case-insensitive path comparison and rejected with
			// AlreadyExist.
			foreach (ListViewItem item in fileList.Items)
			{
				if (string.Compare(item.Text, fileName, true) == 0)
					throw new FileAdditionException("", FileAdditionException.ErrorTypeEnum.AlreadyExist);
			}

			// The file is opened in the converter only to read its duration, first video track,
			// frame rate and audio tracks, then closed; an Open failure propagates to the caller.
			GetAVConverter().Open(fileName);

			double duration = avConverter.Duration;

			ConversionInfo info = new ConversionInfo();
			try
			{
				info.SelectedVideoTrackId = GetAVConverter().FirstVideoTrackIndex;
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
				{
					log.Error(Strings.StringLookup.Get(3214) + ex.Message);
				}
			}

			try
			{
				info.Duration = GetAVConverter().Duration;
				info.OriginalFrameRate = GetAVConverter().OriginalFrameRate;
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
				{
					log.Error(Strings.StringLookup.Get(3276) + ex.Message);
				}
			}

			// A duration of -1 shows placeholder text; otherwise seconds are turned into ticks
			// (times 10^7) and cut to "hh:mm:ss", e.g. 75.5 s gives "00:01:15".
			string durationText = duration == -1d
				? Strings.StringLookup.Get(3376)
				: new TimeSpan((long)(duration * Math.Pow(10d, 7d))).ToString().Substring(0, 8);

			// The row is added before tags are read, and its Tag is set at the end.
			ListViewItem listItem = fileList.Items.Add(fileName);
			listItem.SubItems.Add(durationText);

			GetNameFormatForm().Extension = GetCurrentExtension();

			TrackSet audioTracks = GetAVConverter().GetAudioTracks() as TrackSet;
			GetAVConverter().Close();

			// With audio tracks the first selected track id is set to 0; without them the
			// selection is emptied.
			if (audioTracks.Tracks.Count > 0)
				info.SelectedAudioTrackIds[0] = 0;
			else
				info.SelectedAudioTrackIds.Clear();

			BasicInfo tags = null;
			try
			{
				// Tags are copied only when a tag writer exists and the format takes tags; a read
				// error is logged and the tag fields stay at their defaults.
				if (GetTagWriter() != null && VideoDefs.IsTaggableFormat(fileName))
				{
					tags = (GetTagWriter() as IMediaTagsReader).Read(fileName);
					if (tags != null)
					{
						info.TagAlbum = tags.TagAlbum;
						info.TagArtist = tags.TagArtist;
						info.TagArtWork = tags.TagArtWork;
						info.TagComment = tags.TagComment;
						info.TagGenreName = tags.TagGenreName;
						info.TagTitle = tags.TagTitle;
						info.TagTrack = tags.TagTrack;
						info.TagYear = tags.TagYear;
					}
				}
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
				{
					log.Error(Strings.StringLookup.Get(3386) + ex.Message);
				}
			}

			// Each row's Tag holds its ConversionItem, which the conversion and tag-editing code
			// read back.
			listItem.Tag = new ConversionItem(fileName, Path.GetFileNameWithoutExtension(fileName), info, audioTracks);
			selectedIndex = listItem.Index;

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(3442));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(3510),
				this,
				null,
				null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsITunesInstalled()
		{
			// The result is cached in an object field: null means not checked yet, and an
			// exception during the check counts as false.
			if (isiTunesInstalled == null)
			{
				isiTunesInstalled = false;
				try
				{
					isiTunesInstalled = iTunesHelper.IsITtunesInstalled;
				}
				catch
				{
				}
			}

			return (bool)isiTunesInstalled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetCurrentExtension()
		{
			Preset preset = CurrentPreset;
			if (preset != null)
				return preset.Extension;

			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ConversionItem GetSingleSelectedItem()
		{
			if (fileList.SelectedItems.Count == 1)
				return (ConversionItem)fileList.SelectedItems[0].Tag;

			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SelectPreset(Preset preset)
		{
			// When the preset is not in the visible list but is in the collection, its category is
			// selected first (which refills the presets) and then it is searched for again;
			// presets not in the collection are ignored.
			int index = eDoubleCombo1.IndexOf(preset);
			if (index == -1)
			{
				index = userStandardPresets.Presets.IndexOf(preset);
				if (index == -1)
					return;

				eCategoriesCombo.SelectedIndex = GetPostPresetCategoryIndex(preset.Category);
				index = eDoubleCombo1.IndexOf(preset);
			}

			eDoubleCombo1.SelectedIndex = index;
			eDoubleCombo1.Refresh();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btnBrowseOutputDir_Click(object sender, EventArgs e)
		{
			// Tag is set to true and focus put on the box, so the chosen folder is validated and
			// stored when focus leaves it.
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				eOutputFolder.Text = folderBrowserDialog.SelectedPath;
				eOutputFolder.Tag = true;
				eOutputFolder.Focus();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonOpenOutputDir_Click(object sender, EventArgs e)
		{
			string outputFolder = GetCurrentOutputFolderPath();
			// The folder is created first so that opening it does not fail when it is missing.
			Directory.CreateDirectory(outputFolder);
			FileUtils.OpenDirectory(outputFolder);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonConvert_Click(object sender, EventArgs e)
		{
			if (log.IsTraceEnabled)
			{
				log.Trace(Strings.StringLookup.Get(3528));
			}

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(3574));
			}
			// The extender may take over the conversion by returning a boxed true, in which case
			// nothing else happens here.
			object result = appExtender.DoAction(
				Strings.StringLookup.Get(3652),
				this,
				CurrentPreset,
				null);

			bool handled = result != null && (bool)result;
			if (handled)
			{
				if (log.IsInfoEnabled)
				{
					log.Info(Strings.StringLookup.Get(3680));
				}
				return;
			}

			Directory.CreateDirectory(GetCurrentOutputFolderPath());

			if (fileList.SelectedItems.Count > 1)
				GetWorkerForm().DisplayMode = ProgressDisplayMode.ProgressDetailed;
			else
				GetWorkerForm().DisplayMode = ProgressDisplayMode.ProgressSimple;

			// Every listed file is converted, not only the selected ones.
			convItems = GetConversionItems(false);

			StringBuilder sb = new StringBuilder();

			if (log.IsDebugEnabled)
			{
				log.Debug(Strings.StringLookup.Get(3800));
			}

			foreach (ConversionItem item in convItems)
			{
				sb.Remove(0, sb.Length);
				sb.AppendFormat(Strings.StringLookup.Get(3878), item.OutFileName);

				TrackSet trackSet = item.TrackSet as TrackSet;
				if (trackSet != null)
				{
					// The log entry notes the audio track count whenever it is not exactly one.
					if (trackSet.Tracks.Count > 1 || trackSet.Tracks.Count == 0)
						sb.AppendFormat(Strings.StringLookup.Get(3892), trackSet.Tracks.Count);
				}

				if (log.IsDebugEnabled)
				{
					log.Debug(sb.ToString());
				}
			}

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(3922));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(4022),
				this,
				convItems,
				null);

			// The detailed progress view is used for more than one item, the simple one for a
			// single item.
			GetWorkerForm().DisplayMode = convItems.Count > 1 ? ProgressDisplayMode.ProgressDetailed : ProgressDisplayMode.ProgressSimple;

			ConvertItems(convItems);

			GetWorkerForm().ShowProgressForm(GetCurrentOutputFolderPath());

			convItems = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonAdd_Click(object sender, EventArgs e)
		{
			openFileDialog.RestoreDirectory = true;
			openFileDialog.Multiselect = true;

			StringBuilder errors = new StringBuilder();

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.UseWaitCursor = true;
				this.Refresh();
				Cursor.Current = Cursors.WaitCursor;

				// The list is hidden while adding when the total would pass 10 rows, e.g. 4 new
				// files added to 8 listed; it is shown again below in every case.
				if (openFileDialog.FileNames.Length > 10 || openFileDialog.FileNames.Length + fileList.Items.Count > 10)
					fileList.Visible = false;

				for (int i = 0; i < openFileDialog.FileNames.Length; i++)
				{
					string fileName = openFileDialog.FileNames[i];
					try
					{
						AddFileToList(fileName);
					}
					catch (FileAdditionException ex)
					{
						errors.AppendFormat(Strings.StringLookup.Get(4072), Path.GetFileName(fileName));

						if (ex.ErrorType == FileAdditionException.ErrorTypeEnum.AlreadyExist)
						{
							errors.Append(Strings.StringLookup.Get(4084));
						}
						else if (log.IsErrorEnabled)
						{
							log.Error(Strings.StringLookup.Get(4132) + ex.Message);
						}
					}
					catch (Exception ex)
					{
						errors.AppendFormat(Strings.StringLookup.Get(4182), Path.GetFileName(fileName));
						if (log.IsErrorEnabled)
						{
							log.Error(Strings.StringLookup.Get(4194) + fileName + Strings.StringLookup.Get(4228) + ex.Message);
						}
					}
				}
			}

			fileList.Visible = true;

			// The last row is selected, focused and scrolled into view.
			if (fileList.Items.Count > 0)
			{
				fileList.SelectedItems.Clear();
				fileList.Items[fileList.Items.Count - 1].Selected = true;
				fileList.Select();
				fileList.Items[fileList.Items.Count - 1].Focused = true;
				fileList.EnsureVisible(fileList.Items.Count - 1);
				layoutAdjuster.AdjustColumnWidth();
			}

			Cursor.Current = Cursors.Default;
			this.UseWaitCursor = false;

			if (errors.Length > 0)
			{
				MessageBox.Show(this,
					CommonData.FilesNotOpened + Strings.StringLookup.Get(4238) + errors.ToString(),
					Strings.StringLookup.Get(4246),
					MessageBoxButtons.OK,
					MessageBoxIcon.Asterisk);
			}

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(4264));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(4336),
				this,
				null,
				null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateSelection()
		{
			// selectedIndex is set only when exactly one row is selected.
			selectedIndex = -1;

			int count = fileList.Items.Count;
			if (count != 0 && fileList.SelectedItems.Count == 1)
				selectedIndex = fileList.SelectedItems[0].Index;

			UpdateButtonsState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonRemove_Click(object sender, EventArgs e)
		{
			fileList.BeginUpdate();

			int count = fileList.SelectedItems.Count;
			if (count < 1)
			{
				// The early return must also end the update started above.
				fileList.EndUpdate();
				return;
			}

			int firstIndex = fileList.SelectedItems[0].Index;

			// Each pass removes SelectedItems[0] because the collection shrinks as rows go; if the
			// player holds that file, the preview handler is run first.
			for (int i = 0; i < count; i++)
			{
				if (audioPlayer.FileName == fileList.SelectedItems[0].Text)
					menuPreview_Click(menuPreview, new EventArgs());

				fileList.SelectedItems[0].Remove();
			}

			// Selection moves to the focused row, or else to the first removed position, clamped;
			// removing rows 3 and 4 of 5 leaves 3 rows and selects row 2.
			if (fileList.Focused && fileList.FocusedItem != null)
			{
				fileList.FocusedItem.Selected = true;
				fileList.FocusedItem.EnsureVisible();
			}
			else if (fileList.Items.Count != 0)
			{
				if (firstIndex >= fileList.Items.Count)
					firstIndex = fileList.Items.Count - 1;

				fileList.Items[firstIndex].Focused = true;
				fileList.Items[firstIndex].Selected = true;
			}

			fileList.Select();
			fileList.EndUpdate();

			layoutAdjuster.AdjustColumnWidth();

			UpdateSelection();

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(4364));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(4436),
				this,
				null,
				null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void fileList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Restarting the timer debounces bursts of selection events into one UpdateSelection
			// call on the next tick.
			listUpdateTimer.Stop();
			listUpdateTimer.Start();

			fileList.Refresh(false);

			// Any selection change stops a running preview and resets the menu text.
			if (audioPlayer.IsOpen)
			{
				audioPlayer.Close();
				menuPreview.Text = CommonData.Play;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuClearList_Click(object sender, EventArgs e)
		{
			fileList.Items.Clear();

			layoutAdjuster.AdjustColumnWidth();

			UpdateSelection();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuSaveList_Click(object sender, EventArgs e)
		{
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				int count = fileList.Items.Count;
				StringBuilder sb = new StringBuilder();

				// Writes one line per listed path using a looked-up format; menuLoadList_Click
				// reads the file back line by line.
				for (int i = 0; i < count; i++)
					sb.AppendFormat(Strings.StringLookup.Get(4464), fileList.Items[i].Text);

				StreamWriter writer = new StreamWriter(saveFileDialog.FileName);
				writer.Write(sb.ToString());
				writer.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuLoadList_Click(object sender, EventArgs e)
		{
			if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
			{
				// Loading replaces the current list rather than adding to it.
				menuClearList_Click(sender, e);

				StringBuilder errors = new StringBuilder();

				TextReader reader = new StreamReader(openFileDialog1.FileName);
				while (true)
				{
					// Reading stops at the end of the file or at the first empty line.
					string fileName = reader.ReadLine();
					if (string.IsNullOrEmpty(fileName))
						break;

					try
					{
						AddFileToList(fileName);
					}
					catch (FileAdditionException ex)
					{
						errors.AppendFormat(Strings.StringLookup.Get(4478), Path.GetFileName(fileName));

						if (ex.ErrorType == FileAdditionException.ErrorTypeEnum.AlreadyExist)
						{
							errors.Append(Strings.StringLookup.Get(4490));
						}
						else if (log.IsErrorEnabled)
						{
							log.Error(Strings.StringLookup.Get(4540) + ex.Message);
						}
					}
				}
				reader.Close();

				if (errors.Length > 0)
				{
					MessageBox.Show(CommonData.FilesNotOpened + Strings.StringLookup.Get(4590) + errors.ToString(), CommonData.Warning);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void eOutputFolder_Leave(object sender, EventArgs e)
		{
			// The last stored folder is the value restored when the typed text is rejected.
			string lastOutputFolder = showableProps.GetString(LastOutputFolder_PN);

			try
			{
				// The result is ignored; the call only detects characters the path API rejects,
				// which raise ArgumentException.
				Path.IsPathRooted(eOutputFolder.Text);
			}
			catch (ArgumentException ex)
			{
				if (log.IsErrorEnabled)
				{
					log.Error(Strings.StringLookup.Get(4596) + ex.Message + Strings.StringLookup.Get(4708));
				}

				eOutputFolder.Text = lastOutputFolder;
				eOutputFolder.Tag = false;
				return;
			}

			// Empty or relative text reverts to the stored folder, and the edit flag is cleared.
			if (eOutputFolder.Text == "" || !Path.IsPathRooted(eOutputFolder.Text))
			{
				eOutputFolder.Text = lastOutputFolder;
				eOutputFolder.Tag = false;
			}

			// Without a pending edit (Tag not true) there is nothing to create or store.
			if (eOutputFolder.Tag == null || !(bool)eOutputFolder.Tag)
				return;

			// On success the folder is written to the registry and the props and the edit flag is
			// cleared.
			if (FileUtils.CreateDirectoryWithAlternate(eOutputFolder.Text, appPersonalProfileDir))
			{
				eOutputFolder.Tag = false;
				registry.SetValueSafe(LastOutputFolder_PN, eOutputFolder.Text);
				showableProps.Set(LastOutputFolder_PN, eOutputFolder.Text);
				return;
			}

			// Otherwise the profile folder is used if it exists, and focus returns to the box
			// while the edit flag stays set.
			if (Directory.Exists(appPersonalProfileDir))
			{
				showableProps.Set(LastOutputFolder_PN, appPersonalProfileDir);
				eOutputFolder.Text = appPersonalProfileDir;
			}

			eOutputFolder.Focus();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEOutputFolder_KeyUp(object sender, KeyEventArgs e)
		{
			// Any key except Tab, such as Tab moving focus into the box, marks the text as edited.
			if (e.KeyCode != Keys.Tab)
				eOutputFolder.Tag = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void eCategoriesCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Refills the presets for the new category and remembers the category index for the
			// next run.
			FillFormatCombo((sender as ComboBox).SelectedIndex);
			showableProps.Set(LastCategoryIndex_PN, (sender as ComboBox).SelectedIndex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void cbDevices_SelectionChangeCommitted(object sender, EventArgs e)
		{
			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(4714));
			}
			// SelectionChangeCommitted fires only for user changes, so the extender is not
			// notified of category changes made in code.
			appExtender.DoAction(
				Strings.StringLookup.Get(4802),
				null,
				null,
				null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void fileList_DragDrop(object sender, DragEventArgs e)
		{
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

			foreach (string fileName in files)
			{
				// A file is accepted when its lowercase extension appears in the open dialog's
				// filter, e.g. ".mp4" inside "*.mp4;*.avi".
				if (openFileDialog.Filter.Contains(Path.GetExtension(fileName).ToLower()))
				{
					try
					{
						AddFileToList(fileName);
					}
					catch (FileAdditionException)
					{
						// Already listed or not opened: left out, and the rest are added.
					}
				}
			}

			if (fileList.Items.Count > 0)
				fileList.EnsureVisible(fileList.Items.Count - 1);

			layoutAdjuster.AdjustColumnWidth();

			UpdateButtonsState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void fileList_DragEnter(object sender, DragEventArgs e)
		{
			// Every drag is accepted as a copy; filtering happens on drop.
			e.Effect = DragDropEffects.Copy;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonFFUp_Click(object sender, EventArgs e)
		{
			fileList.BeginUpdate();

			// Nothing moves when the first selected row is already at the top.
			if (fileList.SelectedIndices.Count != 0 && fileList.SelectedIndices[0] < 1)
			{
				fileList.EndUpdate();
				fileList.Focus();
				return;
			}

			// Rows are swapped with the row above in ascending order so a block moves together:
			// selected 2 and 3 become 1 and 2, with the selection following.
			foreach (int index in fileList.SelectedIndices)
			{
				ListViewItem item = fileList.Items[index].Clone() as ListViewItem;
				fileList.Items[index] = fileList.Items[index - 1].Clone() as ListViewItem;
				fileList.Items[index - 1] = item;

				fileList.Focus();
				fileList.Items[index].Selected = false;
				fileList.Items[index - 1].Focused = true;
				fileList.Items[index - 1].Selected = true;
				fileList.Items[index - 1].EnsureVisible();
			}

			fileList.EndUpdate();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonFFDown_Click(object sender, EventArgs e)
		{
			fileList.BeginUpdate();

			int count = fileList.SelectedIndices.Count;
			// Nothing moves when the last selected row is already at the bottom.
			if (fileList.SelectedIndices.Count != 0 && fileList.SelectedIndices[count - 1] > fileList.Items.Count - 2)
			{
				fileList.EndUpdate();
				fileList.Focus();
				return;
			}

			// Descending order keeps a block together: in 4 rows, selected 1 and 2 become 2 and 3.
			for (int i = count - 1; i >= 0; i--)
			{
				int index = fileList.SelectedIndices[i];

				ListViewItem item = fileList.Items[index].Clone() as ListViewItem;
				fileList.Items[index] = fileList.Items[index + 1].Clone() as ListViewItem;
				fileList.Items[index + 1] = item;

				fileList.Focus();
				fileList.Items[index].Selected = false;
				fileList.Items[index + 1].Focused = true;
				fileList.Items[index + 1].Selected = true;
				fileList.Items[index + 1].EnsureVisible();
			}

			fileList.EndUpdate();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btnEditPreset_Click(object sender, EventArgs e)
		{
			// Does nothing when no editor is configured.
			IPresetEditor editor = GetPresetEditor();
			if (editor == null)
				return;

			// The indices are remembered to restore the selection after the collection is
			// replaced.
			int categoryIndex = eCategoriesCombo.SelectedIndex;
			int presetIndex = eDoubleCombo1.SelectedIndex;

			// The editor gets the converter's formats, codecs and video extensions, and the
			// extender when a real one exists.
			presetsProps.Set(editor.FormatList_PN, GetAVConverter().SupportedVideoFormats);
			presetsProps.Set(editor.CodecList_PN, GetAVConverter().SupportedVideoCodecs);

			if (!(appExtender is DummyExtender) && !presetsProps.ContainsKey(editor.AppExtender_PN))
				presetsProps.Set(editor.AppExtender_PN, appExtender);

			presetsProps.Set(editor.VideoExtensioList_PN, GetAVConverter().VideoExtensions);

			editor.Init(userStandardPresets);

			Preset newPreset;
			Preset selectedPreset = eDoubleCombo1.SelectedItem != null
				? (eDoubleCombo1.SelectedItem as CustomListItem<CustomListItemRow>).Object as Preset
				: new Preset();

			// On acceptance the edited collection replaces the current one and is saved, then both
			// combos are rebuilt.
			if (editor.ShowModal(this, presetsProps, selectedPreset, out newPreset))
			{
				userStandardPresets = editor.GetPresetCollection();
				userStandardPresets.Save();

				FillFormatCombo(eCategoriesCombo.SelectedIndex);

				eCategoriesCombo.Items.Clear();
				foreach (string category in userStandardPresets.Categories)
					eCategoriesCombo.Items.Add(category);

				// The category index is clamped to 0 when past the end and is reapplied after
				// FillCategoryCombo relocalizes the names.
				if (categoryIndex >= eCategoriesCombo.Items.Count)
					categoryIndex = 0;

				FillCategoryCombo();

				eCategoriesCombo.SelectedIndex = categoryIndex;

				// The old preset index is kept only when it is above 0 and in range; otherwise the
				// first preset, or -1 for an empty list.
				if (presetIndex < eDoubleCombo1.Items.Count && presetIndex > 0)
					eDoubleCombo1.SelectedIndex = presetIndex;
				else
					eDoubleCombo1.SelectedIndex = eDoubleCombo1.Items.Count > 0 ? 0 : -1;

				eDoubleCombo1.Refresh();
				eCategoriesCombo.Refresh();
			}

			// Whenever the editor hands back a preset, it is selected, switching category if
			// needed.
			if (newPreset != null)
				SelectPreset(newPreset);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void shootTimer_Tick(object sender, EventArgs e)
		{
			// counter adds the timer interval in milliseconds on each tick until it passes
			// showTimerInterval.
			counter += (sender as System.Windows.Forms.Timer).Interval;

			if (counter > showTimerInterval)
				this.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonOptions_Click(object sender, EventArgs e)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug(Strings.StringLookup.Get(4840));
			}

			// The installed flag is passed only when the playlist property is non-empty and not
			// one of two looked-up values; otherwise false.
			string playlistEnabled = propman[iTunesPlaylistEnabled_PN];
			if (!string.IsNullOrEmpty(playlistEnabled) &&
				playlistEnabled != Strings.StringLookup.Get(4888) &&
				playlistEnabled != Strings.StringLookup.Get(4902))
			{
				optionsProps.Set(OptionsForm.ITunesInstalled_PN, IsITunesInstalled());
			}
			else
			{
				optionsProps.Set(OptionsForm.ITunesInstalled_PN, false);
			}

			// The options form gets the available themes, the current theme name, the culture and
			// the version.
			optionsProps.Set(Strings.StringLookup.Get(4908), availableThemes);
			optionsProps.Set(Strings.StringLookup.Get(4942), themeLoader != null ? themeLoader.Name : "");
			optionsProps.Set(Strings.StringLookup.Get(4970), locMgr.CurrentCulture);
			optionsProps.Set(Strings.StringLookup.Get(5002), versionStr);

			GetOptionsForm();

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(5026));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(5132),
				this,
				showableProps,
				null);

			// Options reach the registry only when the dialog returns OK; the extender is told
			// before and after either way.
			if (GetOptionsForm().ShowModal(optionsProps) == DialogResult.OK)
			{
				optionsProps.SaveTo(new RegistryPropsWriter(appRegKey));
			}

			if (log.IsInfoEnabled)
			{
				log.Info(Strings.StringLookup.Get(5188));
			}
			appExtender.DoAction(
				Strings.StringLookup.Get(5282),
				this,
				showableProps,
				null);

			if (log.IsDebugEnabled)
			{
				log.Debug(Strings.StringLookup.Get(5326));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonNameFormat_Click(object sender, EventArgs e)
		{
			// The extension is set first so that the form reflects the current preset.
			GetNameFormatForm().Extension = GetCurrentExtension();
			GetNameFormatForm().ShowDialog(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonEdit_Click(object sender, EventArgs e)
		{
			// Output names are prepared for the selected rows; when the tag editor is accepted,
			// the edited items are written back to those rows in order.
			IList<ConversionItem> items = GetConversionItems(true);

			if (GetTagsEditorForm().ShowModal(this, items))
				UpdateSelectedItems(items);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuSelectAll_Click(object sender, EventArgs e)
		{
			// Each selection raises SelectedIndexChanged, and the debounce timer collapses these
			// into one update.
			foreach (ListViewItem item in fileList.Items)
				item.Selected = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void listUpdateTimer_Tick(object sender, EventArgs e)
		{
			// Stopping makes the timer fire once per burst of selection changes.
			listUpdateTimer.Stop();

			UpdateSelection();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFileListMouseUp(object sender, MouseEventArgs e)
		{
			// A click that leaves nothing selected selects the last row again.
			if (fileList.SelectedIndices.Count == 0 && fileList.Items.Count > 0)
				fileList.SelectedIndices.Add(fileList.Items.Count - 1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuPreview_Click(object sender, EventArgs e)
		{
			if (fileList.SelectedIndices.Count == 0)
				return;

			// Acts on the first selected row; a file counts as audio when it is not a video
			// format.
			string fileName = fileList.Items[fileList.SelectedIndices[0]].Text;
			bool isAudio = !VideoDefs.IsVideoFormat(fileName);

			// For video any open playback is closed and the file is played without changing the
			// menu text; for audio, an open player means stop.
			if (!isAudio)
			{
				if (audioPlayer.IsOpen)
					audioPlayer.Close();
			}
			else if (audioPlayer.IsOpen)
			{
				audioPlayer.Close();
				menuPreview.Text = CommonData.Play;
				return;
			}

			audioPlayer.Open(fileName);

			// The menu switches to Stop only for audio; if opening failed it shows Play.
			if (audioPlayer.IsOpen)
			{
				audioPlayer.Play(false);

				if (isAudio)
					menuPreview.Text = CommonData.Stop;
			}
			else
			{
				menuPreview.Text = CommonData.Play;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuRestart_Click(object sender, EventArgs e)
		{
			Restart(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuMore_Click(object sender, EventArgs e)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and places the controls, loads their text and layout from resources, and wires
		/// each event; several menu items share the handlers of the matching buttons.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuAddFile = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuSelectAll = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRemoveFile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuClearList = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuEditFile = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuSaveList = new System.Windows.Forms.ToolStripMenuItem();
			this.menuLoadList = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.menuPreview = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.menuParameters = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRestart = new System.Windows.Forms.ToolStripMenuItem();
			this.menuMore = new System.Windows.Forms.ToolStripMenuItem();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.shootTimer = new System.Windows.Forms.Timer(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.btnEditPreset = new System.Windows.Forms.Button();
			this.buttonMove = new System.Windows.Forms.Button();
			this.buttonMoveDown = new System.Windows.Forms.Button();
			this.btnBrowseOutputDir = new System.Windows.Forms.Button();
			this.buttonOpenOutputDir = new System.Windows.Forms.Button();
			this.listUpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.eCategoriesCombo = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonOptions = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonConvert = new System.Windows.Forms.Button();
			this.eOutputFolder = new System.Windows.Forms.TextBox();
			this.buttonEdit = new System.Windows.Forms.Button();
			this.buttonNameFormat = new System.Windows.Forms.Button();
			this.lblCount = new System.Windows.Forms.Label();
			this.eDoubleCombo1 = new AlnoZa.Controls.DoubleCombo();
			this.fileList = new AlnoZa.Controls.SkinListView();
			this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.colHeaderDuration = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// openFileDialog
			// 
			this.openFileDialog.Multiselect = true;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAddFile,
            this.toolStripSeparator1,
            this.menuSelectAll,
            this.menuRemoveFile,
            this.menuClearList,
            this.toolStripSeparator2,
            this.menuEditFile,
            this.toolStripSeparator3,
            this.menuSaveList,
            this.menuLoadList,
            this.toolStripSeparator4,
            this.menuPreview,
            this.toolStripSeparator5,
            this.menuParameters,
            this.menuRestart,
            this.menuMore});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
			// 
			// menuAddFile
			// 
			this.menuAddFile.Name = "menuAddFile";
			resources.ApplyResources(this.menuAddFile, "menuAddFile");
			this.menuAddFile.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = Strings.StringLookup.Get(5528);
			resources.ApplyResources(this.toolStripSeparator1, Strings.StringLookup.Get(5570));
			// 
			// menuSelectAll
			// 
			this.menuSelectAll.Name = "menuSelectAll";
			resources.ApplyResources(this.menuSelectAll, "menuSelectAll");
			this.menuSelectAll.Click += new System.EventHandler(this.menuSelectAll_Click);
			// 
			// menuRemoveFile
			// 
			this.menuRemoveFile.Name = "menuRemoveFile";
			resources.ApplyResources(this.menuRemoveFile, "menuRemoveFile");
			this.menuRemoveFile.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// menuClearList
			// 
			this.menuClearList.Name = Strings.StringLookup.Get(5752);
			resources.ApplyResources(this.menuClearList, Strings.StringLookup.Get(5790));
			this.menuClearList.Click += new System.EventHandler(this.menuClearList_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = Strings.StringLookup.Get(5828);
			resources.ApplyResources(this.toolStripSeparator2, Strings.StringLookup.Get(5870));
			// 
			// menuEditFile
			// 
			this.menuEditFile.Name = "menuEditFile";
			resources.ApplyResources(this.menuEditFile, "menuEditFile");
			this.menuEditFile.Click += new System.EventHandler(this.buttonEdit_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = Strings.StringLookup.Get(5968);
			resources.ApplyResources(this.toolStripSeparator3, Strings.StringLookup.Get(6010));
			// 
			// menuSaveList
			// 
			this.menuSaveList.Name = "menuSaveList";
			resources.ApplyResources(this.menuSaveList, "menuSaveList");
			this.menuSaveList.Click += new System.EventHandler(this.menuSaveList_Click);
			// 
			// menuLoadList
			// 
			this.menuLoadList.Name = "menuLoadList";
			resources.ApplyResources(this.menuLoadList, "menuLoadList");
			this.menuLoadList.Click += new System.EventHandler(this.menuLoadList_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = Strings.StringLookup.Get(6232);
			resources.ApplyResources(this.toolStripSeparator4, Strings.StringLookup.Get(6274));
			// 
			// menuPreview
			// 
			this.menuPreview.Name = "menuPreview";
			resources.ApplyResources(this.menuPreview, "menuPreview");
			this.menuPreview.Click += new System.EventHandler(this.menuPreview_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = Strings.StringLookup.Get(6408);
			resources.ApplyResources(this.toolStripSeparator5, Strings.StringLookup.Get(6484));
			// 
			// menuParameters
			// 
			this.menuParameters.Name = Strings.StringLookup.Get(6560);
			resources.ApplyResources(this.menuParameters, Strings.StringLookup.Get(6604));
			this.menuParameters.Click += new System.EventHandler(this.buttonOptions_Click);
			// 
			// menuRestart
			// 
			this.menuRestart.Name = Strings.StringLookup.Get(6648);
			resources.ApplyResources(this.menuRestart, Strings.StringLookup.Get(6712));
			this.menuRestart.Click += new System.EventHandler(this.menuRestart_Click);
			// 
			// menuMore
			// 
			this.menuMore.Name = Strings.StringLookup.Get(6776);
			resources.ApplyResources(this.menuMore, Strings.StringLookup.Get(6840));
			this.menuMore.Click += new System.EventHandler(this.menuMore_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "dmv";
			resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
			// 
			// openFileDialog1
			// 
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			// 
			// shootTimer
			// 
			this.shootTimer.Tick += new System.EventHandler(this.shootTimer_Tick);
			// 
			// btnEditPreset
			// 
			resources.ApplyResources(this.btnEditPreset, "btnEditPreset");
			this.btnEditPreset.Name = "btnEditPreset";
			this.toolTip1.SetToolTip(this.btnEditPreset, resources.GetString("btnEditPreset.ToolTip"));
			this.btnEditPreset.UseVisualStyleBackColor = true;
			this.btnEditPreset.Click += new System.EventHandler(this.btnEditPreset_Click);
			// 
			// buttonMove
			// 
			resources.ApplyResources(this.buttonMove, "buttonMove");
			this.buttonMove.Name = "buttonMove";
			this.toolTip1.SetToolTip(this.buttonMove, resources.GetString("buttonMove.ToolTip"));
			this.buttonMove.UseVisualStyleBackColor = true;
			this.buttonMove.Click += new System.EventHandler(this.buttonFFUp_Click);
			// 
			// buttonMoveDown
			// 
			resources.ApplyResources(this.buttonMoveDown, "buttonMoveDown");
			this.buttonMoveDown.Name = "buttonMoveDown";
			this.toolTip1.SetToolTip(this.buttonMoveDown, resources.GetString("buttonMoveDown.ToolTip"));
			this.buttonMoveDown.UseVisualStyleBackColor = true;
			this.buttonMoveDown.Click += new System.EventHandler(this.buttonFFDown_Click);
			// 
			// btnBrowseOutputDir
			// 
			resources.ApplyResources(this.btnBrowseOutputDir, "btnBrowseOutputDir");
			this.btnBrowseOutputDir.Name = "btnBrowseOutputDir";
			this.toolTip1.SetToolTip(this.btnBrowseOutputDir, resources.GetString(Strings.StringLookup.Get(7400)));
			this.btnBrowseOutputDir.UseVisualStyleBackColor = true;
			this.btnBrowseOutputDir.Click += new System.EventHandler(this.btnBrowseOutputDir_Click);
			// 
			// buttonOpenOutputDir
			// 
			resources.ApplyResources(this.buttonOpenOutputDir, "buttonOpenOutputDir");
			this.buttonOpenOutputDir.Name = "buttonOpenOutputDir";
			this.toolTip1.SetToolTip(this.buttonOpenOutputDir, resources.GetString(Strings.StringLookup.Get(7500)));
			this.buttonOpenOutputDir.UseVisualStyleBackColor = true;
			this.buttonOpenOutputDir.Click += new System.EventHandler(this.buttonOpenOutputDir_Click);
			// 
			// listUpdateTimer
			// 
			this.listUpdateTimer.Tick += new System.EventHandler(this.listUpdateTimer_Tick);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// eCategoriesCombo
			// 
			this.eCategoriesCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.eCategoriesCombo, "eCategoriesCombo");
			this.eCategoriesCombo.FormattingEnabled = true;
			this.eCategoriesCombo.Name = "eCategoriesCombo";
			this.eCategoriesCombo.Tag = "";
			this.eCategoriesCombo.SelectionChangeCommitted += new System.EventHandler(this.cbDevices_SelectionChangeCommitted);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Name = "label5";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// buttonOptions
			// 
			resources.ApplyResources(this.buttonOptions, Strings.StringLookup.Get(7784));
			this.buttonOptions.Name = Strings.StringLookup.Get(7814);
			this.buttonOptions.UseVisualStyleBackColor = true;
			this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
			// 
			// buttonRemove
			// 
			resources.ApplyResources(this.buttonRemove, "buttonRemove");
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.UseVisualStyleBackColor = true;
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.buttonAdd, "buttonAdd");
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonConvert
			// 
			resources.ApplyResources(this.buttonConvert, "buttonConvert");
			this.buttonConvert.Name = "buttonConvert";
			this.buttonConvert.UseVisualStyleBackColor = true;
			this.buttonConvert.Click += new System.EventHandler(this.buttonConvert_Click);
			// 
			// eOutputFolder
			// 
			this.eOutputFolder.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.eOutputFolder, "eOutputFolder");
			this.eOutputFolder.Name = "eOutputFolder";
			this.eOutputFolder.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnEOutputFolder_KeyUp);
			this.eOutputFolder.Leave += new System.EventHandler(this.eOutputFolder_Leave);
			// 
			// buttonEdit
			// 
			resources.ApplyResources(this.buttonEdit, "buttonEdit");
			this.buttonEdit.Name = "buttonEdit";
			this.buttonEdit.UseVisualStyleBackColor = true;
			this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
			// 
			// buttonNameFormat
			// 
			resources.ApplyResources(this.buttonNameFormat, Strings.StringLookup.Get(8144));
			this.buttonNameFormat.Name = Strings.StringLookup.Get(8180);
			this.buttonNameFormat.UseVisualStyleBackColor = true;
			this.buttonNameFormat.Click += new System.EventHandler(this.buttonNameFormat_Click);
			// 
			// lblCount
			// 
			resources.ApplyResources(this.lblCount, "lblCount");
			this.lblCount.BackColor = System.Drawing.Color.Transparent;
			this.lblCount.Name = "lblCount";
			// 
			// eDoubleCombo1
			// 
			this.eDoubleCombo1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.eDoubleCombo1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.eDoubleCombo1.DynamicItemHeight = true;
			resources.ApplyResources(this.eDoubleCombo1, "eDoubleCombo1");
			this.eDoubleCombo1.FormattingEnabled = true;
			this.eDoubleCombo1.Line1Font = new System.Drawing.Font("Microsoft Sans Serif", 8.1F);
			this.eDoubleCombo1.Line2Font = new System.Drawing.Font("Microsoft Sans Serif", 7.9F);
			this.eDoubleCombo1.MinimumSize = new System.Drawing.Size(560, 0);
			this.eDoubleCombo1.Name = "eDoubleCombo1";
			this.eDoubleCombo1.PreciseHeight = 30;
			// 
			// fileList
			// 
			this.fileList.AllowDrop = true;
			this.fileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4,
            this.colHeaderDuration});
			this.fileList.ContextMenuStrip = this.contextMenuStrip1;
			this.fileList.DrawBackgroundImage = true;
			this.fileList.FullRowSelect = true;
			this.fileList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.fileList.HideSelection = false;
			resources.ApplyResources(this.fileList, "fileList");
			this.fileList.Name = "fileList";
			this.fileList.UseCompatibleStateImageBehavior = false;
			this.fileList.View = System.Windows.Forms.View.Details;
			this.fileList.SelectedIndexChanged += new System.EventHandler(this.fileList_SelectedIndexChanged);
			this.fileList.DragDrop += new System.Windows.Forms.DragEventHandler(this.fileList_DragDrop);
			this.fileList.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileList_DragEnter);
			this.fileList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnFileListMouseUp);
			// 
			// columnHeader4
			// 
			resources.ApplyResources(this.columnHeader4, "columnHeader4");
			// 
			// Main
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnEditPreset);
			this.Controls.Add(this.eDoubleCombo1);
			this.Controls.Add(this.buttonMove);
			this.Controls.Add(this.buttonMoveDown);
			this.Controls.Add(this.eCategoriesCombo);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonOptions);
			this.Controls.Add(this.fileList);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonConvert);
			this.Controls.Add(this.eOutputFolder);
			this.Controls.Add(this.buttonEdit);
			this.Controls.Add(this.btnBrowseOutputDir);
			this.Controls.Add(this.buttonOpenOutputDir);
			this.Controls.Add(this.buttonNameFormat);
			this.Controls.Add(this.lblCount);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Main";
			this.Activated += new System.EventHandler(this.Main_Activated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
			this.Load += new System.EventHandler(this.Main_Load);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Fields

		/// <summary>
		/// Set when the app was started with arguments; the form closes itself when conversion
		/// finishes.
		/// </summary>
		private bool isCommandLineProcessing;
		/// <summary>
		/// Replaced wholesale after the preset editor is accepted.
		/// </summary>
		private PresetCollection userStandardPresets;
		private AlnoZa.AppFxApi.IAVConverter avConverter;
		private IMediaTagsWriter mediaTagsWriter;
		private IAppExtender appExtender;
		/// <summary>
		/// Cleared on the first activation so command-line files are handled once.
		/// </summary>
		private bool shouldActionBeMade = true;
		/// <summary>
		/// Tri-state cache: null until checked, then a boxed bool.
		/// </summary>
		private object isiTunesInstalled;
		private string avConvDirectory;
		private ResourceManager resManager;
		/// <summary>
		/// Resolves category names to localized display text.
		/// </summary>
		private ResourceManager commonMessageResManager;
		/// <summary>
		/// Property key built from the controller's UI prefix.
		/// </summary>
		public static readonly string iTunesPlaylistEnabled_PN = AlnoZa.AppFx.Controller.UI_EN + @"ITunesPlaylistEnabled";
		public static readonly string LastOutputFolder_PN = @"LastOutputFolder";
		public static readonly string LastPresetIndex_PN = @"LastPresetIndex";
		public static readonly string LastCategoryIndex_PN = @"LastCategoryIndex";
		private FormProgress workerForm;
		private OptionsForm optionsForm;
		private NameFormatForm nameFormatForm;
		private TagsForm tagsEditorForm;
		private IPresetEditor presetEditor;
		private AudioFilePlayer audioPlayer;
		/// <summary>
		/// Same object as workerForm, set in ConvertItems before conversion starts.
		/// </summary>
		private IProgressDlg progressDlg;
		/// <summary>
		/// Holds the last output folder and the category and preset indices, and is saved to the
		/// registry on closing.
		/// </summary>
		private PropsProvider showableProps;
		private PropsProvider optionsProps;
		private PropsProvider presetsProps;
		private PropsProvider tagsProps;
		/// <summary>
		/// Items of the current run; converter events use their indices into this list.
		/// </summary>
		private IList<ConversionItem> convItems;
		private LayoutAdjuster layoutAdjuster;
		private ToolTip tip;
		/// <summary>
		/// Milliseconds before shootTimer closes the form.
		/// </summary>
		private int showTimerInterval;
		private int playInterval;
		/// <summary>
		/// Milliseconds accumulated by shootTimer ticks.
		/// </summary>
		private int counter;
		/// <summary>
		/// Guards LoadPresets so the broken-file reset happens at most once.
		/// </summary>
		private bool presetsFileReset;
		private bool isSkinned;
		private int selectedIndex;
		private IList<Control> mainFormControls;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox eOutputFolder;
        private System.Windows.Forms.Button buttonConvert;
        private System.Windows.Forms.Button btnBrowseOutputDir;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        /// <summary>
        /// Column 0 shows the path and column 1 the duration; each row's Tag is its ConversionItem.
        /// </summary>
        private AlnoZa.Controls.SkinListView fileList;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader colHeaderDuration;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonOptions;
        private System.Windows.Forms.Button buttonNameFormat;
        private System.Windows.Forms.Button buttonEdit;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblCount;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menuAddFile;
        private System.Windows.Forms.ToolStripMenuItem menuRemoveFile;
        private System.Windows.Forms.ToolStripMenuItem menuClearList;
        private System.Windows.Forms.ToolStripMenuItem menuEditFile;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem menuSaveList;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ToolStripMenuItem menuLoadList;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem menuParameters;
        private System.Windows.Forms.ComboBox eCategoriesCombo;
        /// <summary>
        /// Preset combo whose items wrap Preset objects.
        /// </summary>
        private AlnoZa.Controls.DoubleCombo eDoubleCombo1;
        private System.Windows.Forms.Button btnEditPreset;
        private System.Windows.Forms.Button buttonMove;
        private System.Windows.Forms.Button buttonMoveDown;
        private System.Windows.Forms.Timer shootTimer;
        private System.Windows.Forms.Button buttonOpenOutputDir;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripMenuItem menuSelectAll;
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Debounce timer for selection updates.
        /// </summary>
        private System.Windows.Forms.Timer listUpdateTimer;
        private System.Windows.Forms.ToolStripMenuItem menuPreview;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem menuRestart;
        private System.Windows.Forms.ToolStripMenuItem menuMore;
		#endregion

		/// <summary>
		/// Recomputes the positions and sizes of the main form's controls from the initial values
		/// stored by Init, so repeated calls do not pile up offsets.
		/// </summary>
		private class LayoutAdjuster : LayoutAdjusterBase
		{
			/// <summary>
			/// mainFormLeftOffset is 0 until ApplyCompactLayout records the combo's first X;
			/// isThemeBorderless keeps the flag from the previous background call.
			/// </summary>
			private Main mainForm;
			private int mainFormLeftOffset;
			private bool isThemeBorderless;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override void Init(Form newForm)
			{
				// Records original widths and the folder box location once; the column key is the
				// header's ToString text.
				base.Init(newForm);

				mainForm = base.form as Main;

				initialDimensions[mainForm.eOutputFolder.Name] = mainForm.eOutputFolder.Width;
				initialDimensions[mainForm.fileList.Columns[0].ToString()] = mainForm.fileList.Columns[0].Width;
				initialLocations[mainForm.eOutputFolder.Name] = mainForm.eOutputFolder.Location;
				
				initialDimensions[mainForm.eDoubleCombo1.Name] = mainForm.eDoubleCombo1.Width;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetBorderlessLayout(bool isThemeBorderless)
			{
				// Borderless themes shift the box 5 px right and narrow it by 5; bordered ones
				// raise it 4 px and widen it by 4, e.g. X 100 and width 300 become (105, y) and
				// 295, or (100, y-4) and 304.
				if (isThemeBorderless == true)
				{
					mainForm.eOutputFolder.Location = new Point(
						initialLocations[mainForm.eOutputFolder.Name].X + 5,
						initialLocations[mainForm.eOutputFolder.Name].Y);

					mainForm.eOutputFolder.Width = initialDimensions[mainForm.eOutputFolder.Name] - 5;
				}
				else
				{
					mainForm.eOutputFolder.Location = new Point(
						initialLocations[mainForm.eOutputFolder.Name].X,
						initialLocations[mainForm.eOutputFolder.Name].Y - 4);

					mainForm.eOutputFolder.Width = initialDimensions[mainForm.eOutputFolder.Name] + 4;
				}

				// Uses the DPI that Adjust last stored on the form.
				AdjustLayout(mainForm.dpiX);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private void AdjustFileListBackgrounds(bool isThemeBorderless)
			{
				// The background is recut only when the flag equals the one from the previous
				// call, and the flag is stored either way; the clip is taken 2 px further left for
				// bordered themes.
				if (isThemeBorderless == this.isThemeBorderless)
				{
					if (isThemeBorderless)
					{
						mainForm.fileList.SetBackground(
							GraphicsUtils.GetBitmapClip((Bitmap)mainForm.BackgroundImage,
								mainForm.fileList.Location.X,
								mainForm.fileList.Location.Y,
								mainForm.fileList.Width,
								mainForm.fileList.Height));
					}
					else
					{
						mainForm.fileList.SetBackground(
							GraphicsUtils.GetBitmapClip((Bitmap)mainForm.BackgroundImage,
								mainForm.fileList.Location.X - 2,
								mainForm.fileList.Location.Y,
								mainForm.fileList.Width,
								mainForm.fileList.Height));

						if (mainForm.BackgroundImage == null)
							mainForm.fileList.Refresh();
					}
				}

				this.isThemeBorderless = isThemeBorderless;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private void AdjustLayout(float dpi)
			{
				// Above 96 DPI, e.g. 120, the edit button is stretched to the bottom of the
				// category combo plus 1 px and the preset combo height goes from the designer's 30
				// to 34.
				if (dpi > 96.0f)
				{
					mainForm.btnEditPreset.Height = mainForm.eCategoriesCombo.Top + mainForm.eCategoriesCombo.Height - mainForm.btnEditPreset.Top + 1;

					mainForm.eDoubleCombo1.PreciseHeight = 34;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override void Adjust(bool isThemeBorderless, bool recreateBackgrounds)
			{
				if (recreateBackgrounds)
				{
					// redudant call - triggers control's [huge] refresh as well
					mainForm.eDoubleCombo1.OnSystemThemeChanged(mainForm.visualStylesEnabled);
				}

				// DPI is read from a temporary Graphics of the form that is disposed right away.
				float dpix;
				using (Graphics graphics = mainForm.CreateGraphics())
				{
					dpix = graphics.DpiX;
				}

				// Order: DPI layout, then backgrounds, then the border-dependent placement of the
				// folder box.
				AdjustLayout(dpix);

				mainForm.dpiX = dpix;

				if (recreateBackgrounds)
				{
					AdjustFileListBackgrounds(isThemeBorderless);
				}

				SetBorderlessLayout(isThemeBorderless);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void AdjustColumnWidth()
			{
				if (mainForm.fileList.Items.Count > 0)
				{
					// we use the following method to tell whether the vertical scrollbar is shown - by multiplying item height to their total [max] count
					if (mainForm.fileList.Items[0].Bounds.Height * mainForm.fileList.Items.Count > mainForm.fileList.Height)
					{
						// When the estimated rows overflow, background drawing is turned off and
						// the column loses 22 px; with 17-px rows, 20 rows give 340, which exceeds
						// a 300-px list.
						mainForm.fileList.DrawBackgroundImage = false;
						mainForm.fileList.Columns[0].Width = initialDimensions[mainForm.fileList.Columns[0].ToString()] - 22;

						return;
					}
				}

				mainForm.fileList.DrawBackgroundImage = true;
				mainForm.fileList.Columns[0].Width = initialDimensions[mainForm.fileList.Columns[0].ToString()];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void ApplyCompactLayout(bool singleCategory)
			{
				//Offsets the preset combobox to existing view
				if (mainFormLeftOffset == 0)
					mainFormLeftOffset = mainForm.eDoubleCombo1.Location.X;

				// Undoes an earlier compact move: if the combo sits at X 120 and home is 200, the
				// offset is 80, so it returns to 200 and loses 80 px of width.
				int offset = mainFormLeftOffset - mainForm.eDoubleCombo1.Location.X;

				mainForm.eDoubleCombo1.Location = new Point(
					mainFormLeftOffset,
					mainForm.eDoubleCombo1.Location.Y);
				
				mainForm.eDoubleCombo1.Size = new Size(
					mainForm.eDoubleCombo1.Size.Width - offset,
					mainForm.eDoubleCombo1.Size.Height);

				if (initialDimensions[mainForm.eDoubleCombo1.Name] == 0)
				{
					initialDimensions[mainForm.eDoubleCombo1.Name] = mainForm.eDoubleCombo1.Width;
				}

				// With one category the category combo and its label are hidden, and the preset
				// combo takes their place; initial width 400 at X 200 with the category combo at X
				// 120 gives width 480 at X 120.
				if (singleCategory)
				{
					mainForm.eCategoriesCombo.Visible =
					mainForm.label5.Visible = false;

					mainForm.eDoubleCombo1.Width = initialDimensions[mainForm.eDoubleCombo1.Name] + (mainForm.eDoubleCombo1.Location.X - mainForm.eCategoriesCombo.Location.X);
					mainForm.eDoubleCombo1.Location = new Point(
						mainForm.eCategoriesCombo.Location.X,
						mainForm.eDoubleCombo1.Location.Y);
				}
			}
		}
	}
}
