/*
 * Interactive console sample that drives the gateway wrapper. Main opens a session with StartLAN
 * or StartUSB and, on success, hands control to GWconnected, then calls End once that inner menu
 * returns, so the session is closed before the outer menu shows again. GWconnected keeps only the
 * current node number, which starts at 0, and passes it to every I/O call. Each native result is
 * compared with 1, and any other value makes the sample print GetLastError. Timeout changes are
 * made from the outer menu, outside any session.
 */
namespace LELanioSG_LIB_sampleCsharp
{
    internal class Program
    {
        /// <summary>
        /// Top-level menu loop; it only exits through option 4 or the end of input, and a failed
        /// connect or bad input returns to this menu rather than ending the program.
        /// </summary>
        private static void Main()
        {
            while (true)
            {
                System.Console.WriteLine("1. LAN接続ゲートウェイを使用する");
                System.Console.WriteLine("2. USB接続ゲートウェイを使用する");
                System.Console.WriteLine("3. 通信タイムアウト時間を変更する");
                System.Console.WriteLine("4. 終了");
                System.Console.Write("選択してください : ");
                var choice = System.Console.ReadLine();
                // ReadLine returns null when standard input is closed. Treating null like option 4
                // stops the loop from spinning forever on repeated nulls.
                if (choice == "4" || choice == null)
                {
                    System.Console.WriteLine("終了します");
                    return;
                }
                else if (choice == "1")
                {
                    System.Console.Write("接続先アドレスを入力してください : ");
                    var address = System.Console.ReadLine();
                    System.Console.Write("接続先ポート番号を入力してください : ");
                    var portstr = System.Console.ReadLine();
                    // Any parsed int, including a negative one, is passed to StartLAN unchanged,
                    // so only the native call decides whether the port is acceptable.
                    var port = 0;
                    if (!int.TryParse(portstr, out port))
                    {
                        System.Console.WriteLine("不正な入力です。");
                    }
                    else
                    {
                        // A result other than 1 means no session was opened, so End is called only
                        // on the success path.
                        if (FENBERIO.LELanioSG.StartLAN(address, port) == 1)
                        {
                            GWconnected();
                            // End runs however the inner menu exits, whether through option 6 or
                            // end of input, and closes the session before the outer menu loops.
                            FENBERIO.LELanioSG.End();
                        }
                        else
                        {
                            // GetLastError is read straight after the failed call, before any
                            // other library call can replace the stored error.
                            System.Console.WriteLine("エラー: " + FENBERIO.LELanioSG.GetLastError());
                        }
                    }
                }
                else if (choice == "2")
                {
                    System.Console.Write("接続先COMポート番号を入力してください : ");
                    var comstr = System.Console.ReadLine();
                    var com = 0;
                    if (!int.TryParse(comstr, out com))
                    {
                        System.Console.WriteLine("不正な入力です。");
                    }
                    else
                    {
                        // Follows the same flow as the LAN branch, with the COM port number as the
                        // only input.
                        if (FENBERIO.LELanioSG.StartUSB(com) == 1)
                        {
                            GWconnected();
                            FENBERIO.LELanioSG.End();
                        }
                        else
                        {
                            System.Console.WriteLine("エラー: " + FENBERIO.LELanioSG.GetLastError());
                        }
                    }
                }
                else if (choice == "3")
                {
                    System.Console.Write("タイムアウト時間を入力してください(5-120 sec) : ");
                    var timeoutstr = System.Console.ReadLine();
                    var timeout = 0;
                    if (!int.TryParse(timeoutstr, out timeout))
                    {
                        System.Console.WriteLine("不正な入力です。");
                    }
                    else
                    {
                        // SetTimeout is called with no session open. The 5-120 bound shown in the
                        // prompt is not checked here, so an out-of-range value is reported only
                        // through the library's return status.
                        if (FENBERIO.LELanioSG.SetTimeout(timeout) == 1)
                        {
                            System.Console.WriteLine("変更しました。");
                        }
                        else
                        {
                            System.Console.WriteLine("エラー: " + FENBERIO.LELanioSG.GetLastError());
                        }
                    }
                }
                else
                {
                    System.Console.WriteLine("入力エラー");
                    continue;
                }
            }
        }


        /// <summary>
        /// Inner menu for an open session. reqnode is a local, so each new session starts again at
        /// node 0.
        /// </summary>
        static void GWconnected()
        {
            var reqnode = 0;
            while (true)
            {
                System.Console.WriteLine("現在の通信ノード先 : " + reqnode);
                System.Console.WriteLine("1. 通信ノード先の変更");
                System.Console.WriteLine("2. デジタル出力");
                System.Console.WriteLine("3. デジタル出力状態の取得");
                System.Console.WriteLine("4. デジタル入力");
                System.Console.WriteLine("5. アナログ入力");
                System.Console.WriteLine("6. 終了");
                System.Console.Write("選択してください : ");
                var choice = System.Console.ReadLine();
                if (choice == "6" || choice == null)
                {
                    System.Console.WriteLine("終了します");
                    return;
                }
                else if (choice == "1")
                {
                    System.Console.Write("通信先ノード番号を入力してください : ");
                    var nodestr = System.Console.ReadLine();
                    var node = 0;
                    // On bad input, continue skips the assignment, so the previous node stays in
                    // effect.
                    if (!int.TryParse(nodestr, out node))
                    {
                        System.Console.WriteLine("不正な入力です。");
                        continue;
                    }
                    reqnode = node;
                }
                else if (choice == "2")
                {
                    System.Console.Write("DO出力を10進数数字で入力してください（LSBからDO1、DO2…） : ");
                    var doallstr = System.Console.ReadLine();
                    var doallval = 0;
                    if (!int.TryParse(doallstr, out doallval))
                    {
                        System.Console.WriteLine("不正な入力です。");
                        continue;
                    }
                    // DOall sets every output from a single bit mask. For example, entering 5
                    // (binary 101) turns DO1 and DO3 on and all other DOs off.
                    if (FENBERIO.LELanioSG.DOall(reqnode, doallval) == 1)
                    {
                        System.Console.WriteLine("実行しました。");
                    }
                    else
                    {
                        System.Console.WriteLine("エラー : " + FENBERIO.LELanioSG.GetLastError());
                    }
                }
                else if (choice == "3")
                {
                    var doall = 0;
                    // doall is printed only when the call returns 1. On failure, its initial 0 is
                    // discarded and the error ID is shown instead.
                    if (FENBERIO.LELanioSG.GetDOall(reqnode, ref doall) == 1)
                    {
                        // Prints the same bit mask that option 2 accepts. For example, 6 (binary
                        // 110) means DO2 and DO3 are on.
                        System.Console.WriteLine("現在のDO出力の10進数数字（LSBからDO1、DO2…） : " + doall);
                    }
                    else
                    {
                        System.Console.WriteLine("エラー : " + FENBERIO.LELanioSG.GetLastError());
                    }
                }
                else if (choice == "4")
                {
                    var diall = 0;
                    if (FENBERIO.LELanioSG.DIall(reqnode, ref diall) == 1)
                    {
                        // Decoded like the DO mask, with bit 0 as DI1. For example, 1 means only
                        // DI1 is set.
                        System.Console.WriteLine("現在のDIの10進数数字（LSBからDI1、DI2…） : " + diall);
                    }
                    else
                    {
                        System.Console.WriteLine("エラー : " + FENBERIO.LELanioSG.GetLastError());
                    }
                }
                else if (choice == "5")
                {
                    // AI indexes are zero-based, so AI1 is entered as 0 and AI3 as 2. The index is
                    // passed to AI without a bounds check.
                    System.Console.Write("取得するAI番号を入力してください（AI1 = 0 / AI2 = 1 ...） : ");
                    var aistr = System.Console.ReadLine();
                    var ainum = 0;
                    if (!int.TryParse(aistr, out ainum))
                    {
                        System.Console.WriteLine("不正な入力です。");
                        continue;
                    }
                    var ai = 0;
                    if (FENBERIO.LELanioSG.AI(reqnode, ainum, ref ai) == 1)
                    {
                        // The raw int from the library is printed as is, with no conversion to
                        // volts or any other unit applied here.
                        System.Console.WriteLine("取得した値 : " + ai);
                    }
                    else
                    {
                        System.Console.WriteLine("エラー : " + FENBERIO.LELanioSG.GetLastError());
                    }
                }
            }
        }
    }
}
