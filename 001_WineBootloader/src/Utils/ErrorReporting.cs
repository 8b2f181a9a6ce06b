/*
 * Reports problems either in a modal message box or, when the Ui flag is off, as a line on the
 * console. Every public entry point funnels into the private ReportProblem, which logs the error,
 * then builds the text from a headline, an optional support-contact line and an optional hint. The
 * startup variants choose the headline, title and hint from the kind of exception. Ui must be
 * switched on before WineUtil's native execution is first called, or the setter throws.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace WineBootloader.Utils
{
  internal static class ErrorReporting
  {
    /// <summary>
    /// Starts false, so reports go to the console until Ui is set.
    /// </summary>
    private static bool s_ui;

    public static bool Ui
    {
      get
      {
        return s_ui;
      }
      set
      {
        // Only enabling is guarded; switching Ui off is always allowed.
        if (value && WineUtil.NativeExecCalled)
          throw new Exception("Shall not call NativeExec before UI context");
        s_ui = value;
      }
    }

    /// <summary>
    /// Passes no exception, so the log entry has none; showErrorDetails lands in the private
    /// overload's addContact slot.
    /// </summary>
    public static DialogResult ReportProblem(
      string message,
      string additionalHint = null,
      bool showErrorDetails = true,
      string caption = "Error",
      MessageBoxButtons buttons = MessageBoxButtons.OK,
      MessageBoxIcon icon = MessageBoxIcon.Exclamation)
    {
      return ReportProblem(null, message, additionalHint, showErrorDetails, caption, buttons, icon);
    }

    public static DialogResult ReportProblem(
      string message,
      Exception e,
      bool showErrorDetails = true,
      string caption = "Error",
      MessageBoxButtons buttons = MessageBoxButtons.OK,
      MessageBoxIcon icon = MessageBoxIcon.Exclamation)
    {
      // For an HttpRequestException wrapping a WebException, the inner message is more specific,
      // so it becomes the hint.
      string GetHint(Exception ex)
      {
        return ex is System.Net.Http.HttpRequestException requestException && requestException.InnerException is System.Net.WebException innerException ? innerException.Message : ex.Message;
      }
      // Flatten collapses nested aggregates, and InnerException is the first of them; if there is
      // none, the aggregate itself is kept.
      if (e is AggregateException aggregateException)
      {
        AggregateException flattened = aggregateException.Flatten();
        e = flattened.InnerException ?? e;
      }
      // The exception's message is always offered as the hint, while the exception itself goes to
      // the log.
      return ReportProblem(e, message, GetHint(e), showErrorDetails, caption, buttons, icon);
    }

    private static DialogResult ReportProblem(
      Exception e,
      string message,
      string additionalHint = null,
      bool addContact = true,
      string title = "Error",
      MessageBoxButtons buttons = MessageBoxButtons.OK,
      MessageBoxIcon icon = MessageBoxIcon.Exclamation)
    {
      // Logs before showing anything, and also when e is null.
      Log.Logger.Error(e, message);
      StringBuilder builder = new StringBuilder();
      builder.AppendLine(message);
      if (addContact)
        builder.AppendContactSupport();
      if (!string.IsNullOrEmpty(additionalHint))
        builder.AppendAdditionalHint(additionalHint);
      // In UI mode the user's button choice is returned; in console mode the result is always OK,
      // even when Yes/No buttons were requested.
      if (Ui)
        return MessageBox.Show(builder.ToString(), title, buttons, icon);
      // For example, the output reads "Startup error: This application failed…" followed by the
      // built text.
      Console.WriteLine(string.Format("{0}: {1}", title, builder));
      return DialogResult.OK;
    }

    public static DialogResult ReportStartupProblem(string message)
    {
      // The caller's message becomes the hint under a fixed headline.
      return ReportProblem(null, "This application failed to start successfully.", message, title: "Startup error");
    }

    public static DialogResult ReportStartupProblem(Exception e)
    {
      // Reflection wraps the real failure in TargetInvocationException, so that case reports the
      // inner message.
      switch (e)
      {
        case TargetInvocationException exception:
          return ReportTargetInvocationProblem(exception);
        case MethodAccessException _:
        case System.Security.SecurityException _:
        case System.Security.Policy.PolicyException _:
          return ReportSecurityProblem(e);
        default:
          return ReportUnknownProblem(e);
      }
    }

    public static DialogResult ReportDeveloperProblem(string message)
    {
      // MessageBoxIcon.Hand shows the stop icon.
      return ReportProblem(null, "This application is not packaged properly.", message, title: "Fatal error", icon: MessageBoxIcon.Hand);
    }

    public static DialogResult ReportSecurityProblem(Exception e)
    {
      return ReportProblem(e, "This application is not allowed to run from this location.", "Copying the binaries to another location might help to resolve the issue.", title: "Security error");
    }

    public static DialogResult ReportTargetInvocationProblem(
      TargetInvocationException e)
    {
      // With no inner exception the hint is null and is left out.
      return ReportProblem(e, "This application failed to startup successfully.", e.InnerException?.Message, title: "Startup error");
    }

    public static DialogResult ReportUnknownProblem(Exception e)
    {
      return ReportProblem(e, "This application failed to startup successfully.", e.Message, title: "Unknown startup error");
    }

    private static void AppendContactSupport(this StringBuilder builder)
    {
      builder.AppendLine();
      builder.AppendLine("Please contact support@pelrivia.com for additional help.");
    }

    private static void AppendAdditionalHint(this StringBuilder builder, string message)
    {
      // Whitespace-only hints are dropped here, which is stricter than the caller's IsNullOrEmpty
      // check.
      if (string.IsNullOrWhiteSpace(message))
        return;
      builder.AppendLine();
      builder.Append("Additional hint: ");
      // A hint of 100 or more characters starts on its own line after the label.
      if (message.Length >= 100)
        builder.AppendLine();
      builder.AppendLine(message);
    }
  }
}
