/*
 * Declares App's public events and holds the handlers for application lifecycle and API proxy
 * notifications. The startup handlers write command-line arguments and assembly-resolution figures
 * into ApplicationStatistics.ReportData. The exit handler and the task-exception handler send that
 * report through the proxy when the user has enabled statistics reports. The proxy handlers
 * subscribed in the constructor react to server actions, licence state changes, news id updates
 * and the HTTPS switch, and the action and licence handlers can end the session through
 * ExitApplication. The exit handler finally ends the process with Environment.Exit and the WPF
 * exit code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Windows;
using System.Xml.Linq;

using Ixviro.Bootstrap;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Web.Social.Nominatim;

using Environment = System.Environment;

namespace Ixviro.Cooltweak.Editor
{
	public partial class App
	{
		public override event EventHandler<Core.Utils.EventArgs<CultureInfo>> CultureChanged;
		public event EventHandler<Core.Utils.EventArgs<Cooltweak.Configuration.ActionSettings>> Action;
		public event EventHandler<Core.Utils.EventArgs<KeyValuePair<long, LicenceValidationStatus>>> LicenceStateUpdated;
		public event EventHandler<Core.Utils.EventArgs<long>> LatestNewsIdUpdated;
		public event EventHandler<Core.Utils.EventArgs<bool>> IsHttpsEnabledChanged;

		private void OnApplicationStarting(object sender, StartupEventArgs e)
		{
			this.BootstrapLogger("App.OnApplicationStarting");
			// StartupEventArgs.Args excludes the executable path, unlike
			// Environment.GetCommandLineArgs used in the constructor.
			string[] _args = e.Args;
			string _argsStr = _args.JoinStringValues();
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.OnApplicationStarting");
			// The arguments are stored in the report only when Tracer.Dbg returns true.
			if (Tracer.Dbg("App.OnApplicationStarting", "Args: {0}", _argsStr))
			{
				StatsReportRequestDataV3 _stats = ApplicationStatistics.ReportData;
				StatsApplicationCommonRequestDataV3 _appStats = _stats.Application;
				_appStats.Args = _args;
			}

			Perf.Register(delegate
				{
					int _count = Bootstraper.Current.AssemblyBindings.Count;
					// Placeholders: {0} is the binding count taken before RemoveWhere runs, {1} is
					// the Count of RemoveWhere's result for bindings with ResolveRequestCount <=
					// 1, {2} is the summed ResolveDuration, {3} lists the bindings and {4} is a
					// newline. Arguments are evaluated left to right, so the sum and the list are
					// read after RemoveWhere.
					string _perfLog = string.Format(@"Assembly binder:: Total resolve requests count: '{0}' on '{1}' assembly(s). Total duration: '{2}' Ms.{4}Details:{4}{3}", _count, Bootstraper.Current.AssemblyBindings.RemoveWhere(x => x.ResolveRequestCount <= 1, true).Count, Bootstraper.Current.AssemblyBindings.Sum(x => x.ResolveDuration), Bootstraper.Current.AssemblyBindings.JoinStringValues(Environment.NewLine), Environment.NewLine);
					return Tracer.Dbg("App.AssemblyResolverLog", "There are assembly resolution issues on assemblies. Please verify your installation integrity.{0}{1}", Environment.NewLine, _perfLog);
				});
			// OnApplicationStartingPerf copies the resolver figures and the repository timings
			// into the report.
			Perf.Register(this.OnApplicationStartingPerf);
			Perf.DataBind(delegate
				{
					int _count = Bootstraper.Current.AssemblyBindings.Count;
					// With no bindings the delegate returns true without logging anything.
					if (_count > 0)
					{
						const int _THRESHOLD = 100;

						// {7} is a newline and {3} is the 100 ms threshold; the average, overhead
						// and percentage slots are filled with default(long), which is 0. The
						// delegate returns false when either Warn or Info returns true, and true
						// only when neither does.
						if (Tracer.Warn("App.AssemblyResolverStatistics", "{7}There are {0} assesmbly resolve issues detected. We have measured average resolution time is '{1}' (Ms), and it takes '{2}' (Ms) to resolve all assemblies.{7}In our opinion threshold average time resolution should be '{3}', means assemblies are expected to be resolved below '{3}' (Ms) average.{7}Currently average overhead time is '{4}' (Ms). This means it takes '{5}' (Ms) on average for each assembly. Resolution times show that '{6}'% slower.{7}Hopefully see you one day...", _count, default(long), default(long), _THRESHOLD, default(long), default(long), default(long), Environment.NewLine))
						{
							return false;
						}
						else if (Tracer.Info("App.AssemblyResolverStatistics", "There were assembly resolution problems on assemblies."))
						{
							return false;
						}
					}

					return true;
				});
		}

		/// <summary>
		/// Always returns true after updating the statistics report.
		/// </summary>
		private bool OnApplicationStartingPerf()
		{
			// GetAllAssemblyBindings is called once for each figure; the count, total duration and
			// total request count come from separate calls.
			int _itemCount = WpfRunner.CurrentAssemblyResolver.GetAllAssemblyBindings().Count;
			ApplicationStatistics.ReportData.Application.AssemblyResolveItemCount = _itemCount;
			ApplicationStatistics.ReportData.Application.AssemblyResolveTotalDuration = WpfRunner.CurrentAssemblyResolver.GetAllAssemblyBindings().Sum(x => x.ResolveDuration);
			ApplicationStatistics.ReportData.Application.AssemblyResolveTotalRequestCount = WpfRunner.CurrentAssemblyResolver.GetAllAssemblyBindings().Sum(x => x.ResolveRequestCount);
			// Marks the report as bootstrapped; OnApplicationExiting overwrites this with
			// BootstrapContext.IsBootstraped.
			ApplicationStatistics.ReportData.Application.IsBootstraped = true;
			#region Statistics should be updated here

			IDictionary<SQLiteMetaDataRepository.RepositoryActions, RepositoryActionStats> _actionStats = SQLiteMetaDataRepository.GetRepositoryActionStats();
			foreach (KeyValuePair<SQLiteMetaDataRepository.RepositoryActions, RepositoryActionStats> actionStat in _actionStats)
			{
				StatsActionRequestData _data = new StatsActionRequestData();
				// The action label is the fixed prefix followed by the enum member's name, giving
				// one report entry per repository action.
				_data.Action = @"SQLite Meta repository." + actionStat.Key;
				_data.AverageDuration = actionStat.Value.AverageDuration;
				_data.MaxDuration = actionStat.Value.MaxDuration;
				_data.MinDuration = actionStat.Value.MinDuration;
				_data.TotalCount = actionStat.Value.Count;
				ApplicationStatistics.ReportData.MetaDb.AddAction(_data);
			}
			#endregion
			// Pushes the collected report data together with the current user settings.
			ApplicationStatistics.Update(App.Current.AppSettings.User);
			return true;
		}

		private void OnApplicationExiting(object sender, ExitEventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.OnApplicationExiting");
			ApplicationStatistics.NotifyApplicationExit();
			UserPreferenceInfo _userPreferences = App.CurrentSettings.Preferences;
			// The report is sent only when the user's preferences allow statistics reporting.
			if (_userPreferences.IsStatsReportEnabled)
			{
				StatsReportRequestDataV3 _reportInfo = ApplicationStatistics.ReportData;
				StatsApplicationCommonRequestDataV3 _appInfo = _reportInfo.Application;
				// The resolver figures are recomputed here so the report reflects bindings made
				// after startup.
				_appInfo.IsBootstraped = BootstrapContext.IsBootstraped;
				int _resolverCount = WpfRunner.CurrentAssemblyResolver.GetAllAssemblyBindings().Count;
				_appInfo.AssemblyResolveItemCount = _resolverCount;
				_appInfo.AssemblyResolveTotalDuration = WpfRunner.CurrentAssemblyResolver.GetAllAssemblyBindings().Sum(x => x.ResolveDuration);
				_appInfo.AssemblyResolveTotalRequestCount = WpfRunner.CurrentAssemblyResolver.GetAllAssemblyBindings().Sum(x => x.ResolveRequestCount);
				CooltweakProxy _proxy = ConfigurationManager.GetCooltweakProxy();
				StatsReportResponseData _response = null;
				try
				{
					// A failing send is ignored, so shutdown continues when the API cannot be
					// reached.
					_response = _proxy.SendStatsReportData(_reportInfo);
				}
				catch
				{
					// Ignore
				}
			}

			ApplicationStatistics.NotifyApplicationLoaded();
			int _exitCode = e.ApplicationExitCode;
			Tracer.Dbg("App.OnApplicationExiting", "Exit code '{0}' is registered at finalization...", _exitCode.ToString());
			// The exit status is written after the send above, so the report sent here does not
			// carry it.
			ApplicationStatistics.ReportData.Application.ExitStatus = _exitCode;
			Tracer.TracePerf(_ctx0);
			// Environment.Exit ends the process immediately with the WPF exit code.
			Environment.Exit(_exitCode);
		}

		private void OnTaskProcessException(object sender, Core.Utils.EventArgs<Exception> e)
		{
			// The exception is the first item carried by the event arguments.
			Exception _ex = e[0];
			ErrorManager.TraceError(_ex, "OnTaskProcessException", "Threaded process error.", ErrorGravities.Normal);
			StatsReportResponseData _response = null;
			// Every exception is traced, but only ApiResponseException instances flagged as
			// reportable trigger a report, and only when statistics reporting is enabled; send
			// errors are ignored.
			if (_ex is ApiResponseException)
			{
				try
				{
					if (((ApiResponseException)_ex).IsReportableErrorType)
					{
						UserPreferenceInfo _userPreferences = App.CurrentSettings.Preferences;
						if (_userPreferences.IsStatsReportEnabled)
						{
							StatsReportRequestDataV3 _reportInfo = ApplicationStatistics.ReportData;
							CooltweakProxy _proxy = ConfigurationManager.GetCooltweakProxy();
							_response = _proxy.SendStatsReportData(_reportInfo);
						}
					}
				}
				catch
				{
					// Ignore
				}
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.OnStartup");
			// The base startup runs first, before the ping and the actions file.
			base.OnStartup(e);
			PingManager.SendPingRequestAsync();
			// Reads "Actions.xml" from the application base directory. A missing or invalid
			// file throws out of OnStartup.
			XDocument _doc = XDocument.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Actions.xml"));
			// The parsed settings are read for their CommandId only.
			ActionSettings _actionSettings = ActionSettings.LoadFromXml(_doc);
			Guid _id = _actionSettings.CommandId;
			Tracer.TracePerf(_ctx0);
		}

		private void _cooltweakProxyActionRequested(object sender, Core.Utils.EventArgs<ApiResponseAction> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App._cooltweakProxyActionRequested");
			ApiResponseAction _action = e[0];
			switch (_action.Action)
			{
				case ApiResponseActions.ClientAction:
					// For ClientAction, Data holds JSON that is deserialized into a prompt with a
					// message and a title.
					ApiResponsePromptActionData _prompt = _action.Data.FromJson<ApiResponsePromptActionData>();
					MessageBox.Show(_prompt.Message, _prompt.Title);
					break;
				case ApiResponseActions.Terminate:
					// For Terminate, Data is shown as raw text, then the normal non-forced exit
					// flow starts, which includes the unsaved-changes prompt and the survey.
					MessageBox.Show(_action.Data);
					ExitApplication(false);
					break;
				default:
					// Any other action throws here, so LogApiAction and TracePerf below are
					// skipped.
					throw new ApplicationException(Exceptions.UndefinedType.CastToString());
			}

			Perf.LogApiAction((int)_action.Action);
			Tracer.TracePerf(_ctx0);
		}

		private void _cooltweakProxyLicenceStateUpdated(object sender, Core.Utils.EventArgs<KeyValuePair<long, LicenceValidationStatus>> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App._cooltweakProxyLicenceStateUpdated");
			// A missing licence id becomes 0, so updates for licence 0 also match when no licence
			// is set.
			long _currentLicenceId = ApplicationManager.GetLicenceId() ?? 0;
			if (Tracer.Info("App._cooltweakProxyLicenceStateUpdated", "Licence '{0}-{1}' state updated, checking feedback...", e[0].Key, e[0].Value))
			{
				KeyValuePair<long, LicenceValidationStatus> _licenceInfo = e[0];
				// Updates for other licences are ignored.
				if (_licenceInfo.Key == _currentLicenceId)
				{
					LicenceValidationStatus _status = _licenceInfo.Value;
					// The "G" format gives the enum member's name, or the names joined by commas
					// when the value combines flags.
					string _alertMessage = _status.ToString("G");
					MessageBox.Show(_alertMessage);
					// A Forbidden status ends the session through the non-forced exit flow after
					// both message boxes have been closed.
					if (_status.Has(LicenceValidationStatus.Forbidden))
					{
						MessageBox.Show("Forbidden");
						ExitApplication(false);
					}
				}
			}

			Tracer.TracePerf(_ctx0);
		}

		private void _cooltweakProxyLatestNewsIdUpdated(object sender, Core.Utils.EventArgs<long> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App._cooltweakProxyLatestNewsIdUpdated");
			long _latest = e.Value;
			if (Tracer.Dbg("App._cooltweakProxyNewsNotification", "Latest news id is updated to '{0}'... Checking validity.", _latest.ToString()))
			{
				// Checks for unread news without changing the user's news preferences.
				if (ConfigurationManager.IsUserUnreadNews(_latest))
				{
					// The context is freed before the news notification starts.
					this.ChangeContext(ApplicationContext.Free);
					DialogManager.StartNewNotificationProcess(CommonNotificationTypes.NewsAvailable, @"CoolNotify://notify.example/getallnews#/News");
				}
			}

			Tracer.TracePerf(_ctx0);
		}

		private void _cooltweakProxyIsHttpsEnabledChanged(object sender, Core.Utils.EventArgs<bool> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App._cooltweakProxyIsHttpsEnabledChanged");
			// The proxy's new HTTPS flag is copied into ConfigurationManager.
			ConfigurationManager.IsApiHttpsEnabled = e.Value;
			Tracer.TracePerf(_ctx0);
		}
	}
}
