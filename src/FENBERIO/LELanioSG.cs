/*
 * Exposes the gateway library's exported native functions to C# through P/Invoke, as static extern
 * methods on a single class that holds no fields, so any session state is kept on the native side.
 * A session is opened with StartLAN or StartUSB, the per-node I/O calls are made while it is open,
 * and End closes it. Each call returns an int status, which the doc comments give as 1 on success.
 * After a result other than 1, GetLastError returns the library's last error ID. Results come back
 * through the return value, through ref parameters or through a caller-allocated array.
 */
using System.Runtime.InteropServices;

namespace FENBERIO
{
    /// <summary>
    /// No CharSet or CallingConvention is set, so the DllImport defaults apply: StartLAN's address
    /// string is marshaled as ANSI, and the platform's default calling convention is used. AIall
    /// receives only a pointer to the int[] and no length, so the caller must allocate one element
    /// per channel before calling.
    /// </summary>
    public class LELanioSG
    {
        /// <summary>
        /// LAN接続ゲートウェイを使用します。
        /// </summary>
        /// <param name="address">ゲートウェイに設定したIPアドレスを入力</param>
        /// <param name="port">ポート番号の固定値「5495」を入力</param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_StartLAN")]
        public static extern int StartLAN(string address, int port);
        /// <summary>
        /// USB接続ゲートウェイを使用します。
        /// </summary>
        /// <param name="COM">ゲートウェイを接続したCOMポート番号を入力</param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_StartUSB")]
        public static extern int StartUSB(int COM);
        /// <summary>
        /// 接続ゲートウェイの通信が終了します。
        /// </summary>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_End")]
        public static extern int End();
        /// <summary>
        /// 最後に起きたライブラリ内のエラーを返します。
        /// </summary>
        /// <returns>エラーIDを返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_GetLastError")]
        public static extern int GetLastError();
        /// <summary>
        /// Has no doc comment. The native call writes model and id through ref, and the int result
        /// is a status code like the other calls, so read the two values only after checking for
        /// success.
        /// </summary>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_GetModelId")]
        public static extern int GetModelId(int node, ref int model, ref int id);
        /// <summary>
        /// 接続先からの返信を待つタイムアウト時間を設定します。
        /// </summary>
        /// <param name="time">5-120 秒を入力</param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_SetTimeout")]
        public static extern int SetTimeout(int time);
        /// <summary>
        /// 指定したPIO番号の出力を上昇・下降させます。
        /// </summary>
        /// <param name="node">出力を行う対象ゲートウェイを指定</param>
        /// <param name="pio">DO出力の番号</param>
        /// <param name="active">1ならDO出力上昇。0なら下降。</param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_DO")]
        public static extern int DO(int node, int pio, int active);
        /// <summary>
        /// 複数のDOを一括で出力させます。
        /// </summary>
        /// <param name="node">出力を行う対象ゲートウェイを指定</param>
        /// <param name="piobit">10進数整数を2進数に変換。1の位から順推移してDO1、DO2…<br></br><br> 出力にしたいDOは１「ON」、出力しないのは０を入力</br></param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_DOall")]
        public static extern int DOall(int node, int piobit);
        /// <summary>
        /// 現在の複数DO出力状態を取得します。
        /// </summary>
        /// <param name="node">出力状態の対象ゲートウェイを指定</param>
        /// <param name="signal">出力状態をint変数に保存。返す値は10進数整数。</param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_GetDOall")]
        public static extern int GetDOall(int node, ref int signal);
        /// <summary>
        /// DIの状態を取得します。
        /// </summary>
        /// <param name="node">取得する対象ゲートウェイを指定</param>
        /// <param name="signal">状態をint変数に保存。返す値は10進数整数。</param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_DIall")]
        public static extern int DIall(int node, ref int signal);
        /// <summary>
        /// AIの値を取得します。
        /// </summary>
        /// <param name="node">取得する対象ゲートウェイを指定</param>
        /// <param name="val">AIの値をint変数に保存。返す値は10進数整数。</param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_AI")]
        public static extern int AI(int node, int AI, ref int val);
        /// <summary>
        /// 全チャンネルのAI値を取得。
        /// </summary>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_AIall")]
        public static extern int AIall(int node, int[] val);
        /// <summary>
        /// AI取得するレンジ(範囲)を10-10Vまで設定できます。
        /// </summary>
        /// <param name="node">通信ゲートウェイを指定</param>
        /// <param name="AI">AIの番号を入力　AI1なら0、AI2=1 … </param>
        /// <param name="range">変更するレンジ(範囲)を入力</param>
        /// <returns>関数が正常に完了すれば1を返す</returns>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_SetAIRange")]
        public static extern int SetAIRange(int node, int AI, int range);
        /// <summary>
        /// Mirrors SetAIRange, taking the same node and zero-based AI index. The range is returned
        /// through the ref parameter instead of being passed in.
        /// </summary>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_GetAIRange")]
        public static extern int GetAIRange(int node, int AI, ref int range);
        /// <summary>
        /// Takes the node and AI index in the same way as SetAIRange, plus four int settings passed
        /// by value. GetTC below hands the same four values back.
        /// </summary>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "LELanioSG_SetTC")]
        public static extern int SetTC(int node, int AI, int tc_type, int j, int bd, int bf);
        /// <summary>
        /// The four ref ints are written by the native call, so treat them as valid only when the
        /// returned status signals success.
        /// </summary>
        [DllImport("LELanioSG_LIB.dll", EntryPoint = "GetTC")]
        public static extern int GetTC(int node, int AI, ref int tc_type, ref int j, ref int bd, ref int bf);
    }
}
