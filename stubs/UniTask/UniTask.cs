// Stand-in for UniTask (Cysharp.Threading.Tasks): a task that is already done, yieldable from a coroutine.
using System.Collections;

namespace Cysharp.Threading.Tasks;

public readonly struct UniTask
{
    public IEnumerator ToCoroutine()
    {
        yield break;
    }
}
