using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Valnonix.DigitalSigner;
using Valnonix.DigitalSigner.Properties;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ValnonixDigitalSigner.Tests
{
    /// <summary>
    /// Drives a frmMain as the program starts it, on one UI thread shared by all tests. Every
    /// dialog that opens meanwhile (message boxes, file and folder dialogs, the program's own
    /// forms) is recorded as "title: text" and answered with the next queued answer: a
    /// DialogResult, a path for a file or folder dialog, or an action on the form; OK when none
    /// is queued.
    /// </summary>
    public sealed class Signer
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static readonly Queue<object> answers = new Queue<object>();
        private static readonly HashSet<Form> answered = new HashSet<Form>();
        public static readonly List<string> Dialogs = new List<string>();

        static Signer()
        {
            // A program's base folder ends with a separator, and the form appends file names to
            // it; the test host's does not.
            AppDomain.CurrentDomain.SetData("APP_CONTEXT_BASE_DIRECTORY", AppContext.BaseDirectory.TrimEnd('/') + "/");
            // A DoEvents loop rather than Application.Run, which the Exit button would end.
            Thread thread = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate { AnswerDialogs(); };
                timer.Start();
                while (true)
                {
                    Action action;
                    if (work.TryTake(out action, 20))
                    {
                        action();
                    }
                    Application.DoEvents();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public readonly frmMain Form;
        public readonly string Dir = Temp.Folder();

        private Signer(string tokenFolder)
        {
            Environment.SetEnvironmentVariable("ETOKEN_DIR", tokenFolder);
            Form = new frmMain();
            Form.Show();
            WaitUntil(() => !Get<System.ComponentModel.BackgroundWorker>("slotRetrieve").IsBusy && Status != "Scanning for tokens...");
        }

        /// <summary>Runs body on the UI thread with a shown window whose token folder holds the given tokens.</summary>
        public static void With(Action<Signer> body, params string[] tokens)
        {
            string tokenFolder = Temp.Folder();
            for (int i = 0; i < tokens.Length; i++)
            {
                System.IO.File.Copy(tokens[i], Path.Combine(tokenFolder, "token" + i + ".pfx"));
            }
            WithDriver(tokenFolder, body);
        }

        /// <summary>As With, with ETOKEN_DIR set to tokenFolder (null: no driver).</summary>
        public static void WithDriver(string tokenFolder, Action<Signer> body)
        {
            OnUi(() =>
            {
                Signer signer = new Signer(tokenFolder);
                try
                {
                    body(signer);
                }
                finally
                {
                    signer.Idle();
                    signer.Form.Dispose();
                    answers.Clear();
                    Dialogs.Clear();
                }
            });
        }

        /// <summary>Runs action on the UI thread and rethrows what it throws.</summary>
        public static void OnUi(Action action)
        {
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e is TargetInvocationException ? e.InnerException : e);
                }
                done.Set();
            });
            done.Wait();
            error?.Throw();
        }

        public static void Answer(params object[] next)
        {
            foreach (object answer in next)
            {
                answers.Enqueue(answer);
            }
        }

        /// <summary>The dialogs seen since the last call, which it forgets.</summary>
        public static List<string> TakeDialogs()
        {
            List<string> seen = new List<string>(Dialogs);
            Dialogs.Clear();
            return seen;
        }

        private static void AnswerDialogs()
        {
            // Mono shows a common dialog's form again each time, so it is answered each time.
            answered.RemoveWhere(dialog => !dialog.Visible);
            foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                if (dialog is frmMain || answered.Contains(dialog) || !dialog.Visible)
                {
                    continue;
                }
                answered.Add(dialog);
                object answer = answers.Count > 0 ? answers.Dequeue() : DialogResult.OK;
                MethodInvoker reply = () =>
                {
                    try
                    {
                        Reply(dialog, answer);
                    }
                    catch (Exception e)
                    {
                        Dialogs.Add("test helper: " + e.Message);
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                };
                if (dialog.InvokeRequired)
                {
                    dialog.BeginInvoke(reply);
                }
                else
                {
                    reply();
                }
            }
        }

        private static void Reply(Form dialog, object answer)
        {
            FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            Dialogs.Add(dialog.Text + ": " + (message != null ? message.GetValue(dialog) : string.Join(" ", Controls(dialog).OfType<Label>().Select(l => l.Text))));
            if (answer is Action<Form>)
            {
                ((Action<Form>)answer)(dialog);
            }
            else if (answer is string)
            {
                object owner = dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                if (owner is FolderBrowserDialog)
                {
                    typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, answer);
                    dialog.DialogResult = DialogResult.OK;
                }
                else
                {
                    Controls(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = (string)answer;
                    Controls(dialog).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                }
            }
            else
            {
                dialog.DialogResult = (DialogResult)answer;
            }
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                {
                    yield return grandChild;
                }
            }
        }

        public T Get<T>(string field)
        {
            return Field<T>(Form, field);
        }

        public static T Field<T>(object owner, string field, Type declaredIn = null)
        {
            return (T)(declaredIn ?? owner.GetType()).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(frmMain).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Form, args);
        }

        /// <summary>Raises a control's event through its protected On... method.</summary>
        public static void Raise(Control control, string onEvent, EventArgs args)
        {
            control.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { args.GetType() }, null).Invoke(control, new object[] { args });
        }

        public void Click(string item)
        {
            Get<ToolStripItem>(item).PerformClick();
            Pump(300);
        }

        public static string[] Names(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        public string Status
        {
            get { return Get<Label>("lblTokenInfo").Text; }
        }

        public ListView WorkArea
        {
            get { return Get<ListView>("lvFilesToBeSigned"); }
        }

        public ListView SignedFiles
        {
            get { return Get<ListView>("lvSignedFiles"); }
        }

        public TextBox Info
        {
            get { return Get<TextBox>("txtSignerInfo"); }
        }

        /// <summary>Waits for the token scan and the key store check to finish.</summary>
        public void Idle()
        {
            WaitUntil(() => !Get<System.ComponentModel.BackgroundWorker>("keyStoreWorker").IsBusy && !Get<System.ComponentModel.BackgroundWorker>("slotRetrieve").IsBusy);
        }

        public void WaitUntil(Func<bool> condition, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    throw new TimeoutException("Waited " + milliseconds + " ms; dialogs: " + string.Join(" | ", Dialogs));
                }
                Pump(20);
            }
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (watch.ElapsedMilliseconds < milliseconds);
        }

        /// <summary>Opens a folder in the tree as a user would, from My Computer and the root drive.</summary>
        public void OpenFolder(string folder)
        {
            Get<Hypercoder.Windows.Forms.FolderTree>("folderTree1").SelectNodeFromFullPath("My Computer\\/\\" + folder.Trim('/').Replace('/', '\\'));
            Pump(100);
        }

        /// <summary>Opens each file's folder and double-clicks the file in the file list.</summary>
        public void Queue(params string[] files)
        {
            foreach (string file in files)
            {
                OpenFolder(Path.GetDirectoryName(file));
                Hypercoder.Windows.Forms.FileList list = Get<Hypercoder.Windows.Forms.FileList>("fileList1");
                list.Refresh();
                list.Items.Cast<ListViewItem>().First(i => i.Text == Path.GetFileName(file)).Selected = true;
                Raise(list, "OnDoubleClick", EventArgs.Empty);
            }
        }

        /// <summary>Drops files on the Work Area as dragging them from the file list does: their paths.</summary>
        public void Drop(params string[] files)
        {
            DragEventArgs drop = new DragEventArgs(new DataObject(files), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            Raise(WorkArea, "OnDragEnter", drop);
            Xunit.Assert.Equal(DragDropEffects.All, drop.Effect);
            Raise(WorkArea, "OnDragDrop", drop);
        }

        public void Select(params int[] rows)
        {
            WorkArea.SelectedIndices.Clear();
            foreach (int row in rows)
            {
                WorkArea.Items[row].Selected = true;
            }
            Pump(50);
        }

        public string File(string name, string text)
        {
            string path = Path.Combine(Dir, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Signs a file with the form's own DSCrypto into name.ent beside it.</summary>
        public string Signed(string name, string text)
        {
            string file = File(name, text);
            Xunit.Assert.Contains(" : Signed", Form.crypto.Sign(new string[] { file }, new string[] { file + ".ent" }, 1));
            return file + ".ent";
        }

        /// <summary>A copy of a signed file with one byte of the signed content changed.</summary>
        public static string Tamper(string signedFile)
        {
            byte[] bytes = System.IO.File.ReadAllBytes(signedFile);
            int at = System.Text.Encoding.ASCII.GetString(bytes).IndexOf("content");
            bytes[at] ^= 0x20;
            string tampered = Path.Combine(Path.GetDirectoryName(signedFile), "tampered.ent");
            System.IO.File.WriteAllBytes(tampered, bytes);
            return tampered;
        }
    }

    public static class Temp
    {
        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "vds-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// The test PKI from make-pki.sh, and its place in the current user's certificate stores
    /// (under XDG_CONFIG_HOME, which the test command points at a fresh folder).
    /// </summary>
    public static class Pki
    {
        public static readonly string Dir = Make();
        public const string Pin = "1234";

        public static string UserPfx
        {
            get { return Path.Combine(Dir, "user.pfx"); }
        }

        private static string Make()
        {
            string dir = Temp.Folder();
            Run("bash", "\"" + Path.Combine(AppContext.BaseDirectory, "make-pki.sh") + "\" \"" + dir + "\"");
            return dir;
        }

        /// <summary>The CA in the Root store and the user's certificate and key in My.</summary>
        public static void Install()
        {
            Store(StoreName.Root, store => store.Add(new X509Certificate2(Path.Combine(Dir, "ca.cer"))));
            Run("certmgr", "-add -c My \"" + Path.Combine(Dir, "user.cer") + "\"");
            Run("certmgr", "-importKey -c -p " + Pin + " My \"" + UserPfx + "\"");
        }

        public static void RemoveCa()
        {
            Store(StoreName.Root, store => store.RemoveRange(new X509Certificate2Collection(store.Certificates.Cast<X509Certificate2>().ToArray())));
        }

        private static void Store(StoreName name, Action<X509Store> change)
        {
            X509Store store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            change(store);
            store.Close();
        }

        public static string Run(string program, string arguments, string folder = null)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = folder ?? Dir ?? "."
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
