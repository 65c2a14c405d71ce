/*
 * Runs a function on a newly created thread set to single-threaded apartment state and exposes its
 * completion as a Task. A return value completes the task, and an exception faults it.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace bigui
{
    internal class STATask
    {
        /// <summary>
        /// 同期メソッドをSTAスレッドで非同期実行するためのメソッド
        /// </summary>
        /// <remarks>
        /// 「STAらしきスレッド」で処理を行う
        /// </remarks>
        public static Task Run<T>(Func<T> func)
        {
            // 戻り値の型のTaskCompletionSourceを作成
            var tcs = new TaskCompletionSource<T>();

            // STAらしきスレッド作成
            var thread = new Thread(() =>
            {
                try
                {
                    // 渡されたメソッドを実行して、結果を設定する
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    // 例外が発生した場合は処理を中断して例外をセットする
                    tcs.SetException(e);
                }
            });
            // STAを指定する
            thread.SetApartmentState(ApartmentState.STA);
            // The apartment state must be set before Start. The returned task completes when the
            // thread finishes the function.
            thread.Start();

            return tcs.Task;
        }

        // 処理前後に何もやることが無い場合はbool型を返す版のラッパーを利用しよう
        public static Task Run(Action act)
        {
            // Run<T>メソッドの型パラメータにブール値を使用して処理
            return Run(() =>
            {
                act();
                // A dummy result lets the Action overload reuse the function overload.
                return true;
            });
        }
    }
}
