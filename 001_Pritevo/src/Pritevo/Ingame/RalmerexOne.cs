/*
 * Drives a single card through Init, Load, Jump, Fadeout and End. Init stores its data and starts
 * move, which waits, places the card 400 units left of its row position, switches to Load and
 * tweens it in. move then polls pos and stat: moveNext changes pos for a shift or sets Jump, which
 * plays the exit animation and ends the loop. Update applies alpha to every child sprite each
 * frame and enlarges a Load card at the front. moveClear reports to RalmerexMove after each move,
 * and moveEnd sets End, which RalmerexMove watches.
 */
using System.Collections.Generic;
using UnityEngine;
using Pritevo.Utility;
using Pritevo.SceneParameter;
using DG.Tweening;

namespace Pritevo.Ingame
{
    public class RalmerexOne : MonoBehaviour
    {
        public enum Stat
        {
            Init, Load, Jump, Fadeout, End,
        };

        public int slot;                       // ばーちゃるスロット、見た目上の左から0, 1, 2...
        public int pos;                        // 横の位置。つまりシステムに近い順かつユーザーにも近い順に 0, 1, 2, 3...
        public int character_id;               // 項目欄に表示する奴の画像
        public int kouka_id;                   // 0 だったらまだ読み込んで無いということ、つまり isExist を満たさない
        public Stat stat;                      // 所謂ステート
        public bool isMoveNow;                 // 今移動している場合、メインループでは移動が完了するまで、右クリックしても反応しないようにする
        public RalmerexMove ralmerexMove;          // ほかの奴にも場所を教えるために保持しておく
        /// <summary>
        /// Each step away from the front moves the card 50 units further left.
        /// </summary>
        const int kXWid = -50; // ウニョーンと移動する送りピッチ
        int button_character_id;               // システムが描写＆調査すべき対象
        float alpha;                           // fadeoutの濃度
        /// <summary>
        /// zoomPos is the x of row position 1 (-92), and it is worked out lazily on the first
        /// Update.
        /// </summary>
        float zoomPos;                         // Load の最後
        UISprite[] uiSpriteArray;              // アルファブレンド

        // 最初の登録
        public void Init(int _slot, int _character_id, int _kouka_id, RalmerexMove _ralmerexMove)
        {
            slot          = _slot;
            character_id  = _character_id;
            kouka_id      = _kouka_id;
            pos           = _slot;
            stat          = Stat.Init;
            ralmerexMove    = _ralmerexMove;
            alpha         = 1f;

            StartCoroutine(move());
        }

        public void Update()
        {
            if (zoomPos == 0f)
            {
                zoomPos = tgtPos(Stat.Load, 1).x;
            }
            if (stat == Stat.Load)
            {
                // Only a card right of position 1's x, meaning the front card at x -19 or one
                // sliding toward it, is scaled toward 1.41.
                if (transform.localPosition.x > zoomPos)  // 数値は実機で調整する
                {
                    transform.DOScale(1.41f, 0.2f).SetUpdate(true);  // 拡大はLoadの時
                }
            }

            if (uiSpriteArray == null)
            {
                // The child sprites are found once and then receive this card's alpha every frame,
                // which is how the alpha tweens fade the card.
                uiSpriteArray = GetComponentsInChildren<UISprite>();
            }
            if (uiSpriteArray != null)
            {
                foreach (UISprite uiSprite in uiSpriteArray)
                {
                    uiSprite.alpha = alpha;
                }
            }
        }

        public int isExistCharacterID()
        {
            // Init and Load come before Jump in the enum, so the card counts as present until it
            // starts its exit.
            if ((int)stat < (int)Stat.Jump)
            {
                return character_id;  // まだ生きている場合
            }
            else
            {
                return 0;  // まだ消えている場合
            }
        }
        public int getNowOnSlotCharacterID()
        {
            if ((int)stat < (int)Stat.Jump)
            {
                // While the card is alive, an empty card returns -1 so callers can tell it apart
                // from 0, which means already gone.
                return (character_id == 0) ? (-1) : (character_id);  // 空白を含むまだ生き方
            }
            else
            {
                return 0;  // まだ消えている場合
            }
        }

        Vector3 tgtPos(Stat stat, int pos)
        {
            float px, py;
            px = py = 0f;
            // Position 0 is fixed at (-19, -65). Other positions step left from there: pos 1 gives
            // x = -50 - 54 - 27 + 50 - 11 = -92 and pos 2 gives -142, both at y = -68.
            if (stat == Stat.Init || stat == Stat.Load)
            {
                if (pos == 0)
                {
                    px = -19f;
                    py = -65;
                }
                else
                {
                    px = kXWid * pos - 54 - 27 + 50 - 11;
                    py = -68;
                }
                if (stat == Stat.Init)
                {
                    // Init adds a 400-unit offset to the left, so the entry tween slides the card
                    // in from off to the side.
                    px -= 400;
                }
            }
            else if (stat == Stat.Jump)
            {
                px = 147;
                py = 133;
            }
            else if (stat == Stat.Fadeout && this.character_id == this.button_character_id)
            {
                // Fadeout has a target only when this card matches the pressed button and a
                // "UnitButton_###" object is found (x = button x + 699, y = -25); otherwise it
                // returns (0, 0).
                GameObject obj = GameObject.Find("UnitButton_" + this.character_id.ToString("000"));
                if (obj != null)
                {
                    px = obj.transform.localPosition.x + 669 + 30;
                    py = -25;
                }
            }
            return new Vector3(px, py, 0);
        }

        public int moveNext(int _button_character_id)
        {
            // Only Load cards move. The front card switches to Jump and ends at pos -1; others
            // move one place nearer the front, and cards in any other state return their pos
            // unchanged.
            if (this.stat == Stat.Load)
            {
                if (pos == 0)
                {
                    this.button_character_id = _button_character_id;
                    this.stat                = Stat.Jump;
                }
                --pos;
            }
            return pos;
        }

        System.Collections.IEnumerator move()
        {
            yield return new WaitForSeconds(1f);  // 何故かInitするときが一番重いので、完了してから始める
            transform.localPosition = tgtPos(stat, pos);
            transform.localScale = new Vector3(0.711f, 0.711f, 0.711f);

            // Slots enter one after another, 0.2 s apart: slot 3 waits 0.6 s.
            yield return new WaitForSeconds(((float)slot) * 0.2f);

            this.stat = Stat.Load;
            _comeIn();
            int posBak = this.pos;
            Stat statBak = this.stat;

            while (true)
            {
                // 移動コマンドが来たときだけ処理
                if (this.pos != posBak || this.stat != statBak)
                {
                    // The snapshot is taken after each change, so every new pos or stat value set
                    // by moveNext triggers exactly one tween.
                    posBak = this.pos;
                    statBak = this.stat;

                    if (this.stat == Stat.Load)
                    {
                        _moveRight();
                    }
            else if (this.stat == Stat.Jump)
            {
                        _moveOrJump();
                        break;  // スキルを使ったらこのコルーチンは終わり
                    }
                }
                yield return null;
            }
        }

        void _comeIn()
                {
            // 登場する
            isMoveNow = true;
            Sequence sq = DOTween.Sequence();
            // With true as the argument, these entry and shift tweens ignore Time.timeScale.
            sq.SetUpdate(true);
            sq.Append(transform.DOLocalMove(tgtPos(stat, pos), 0.5f));

            // 移動完了
            sq.AppendCallback(() => moveClear(this));
            sq.Play();
        }

        void _moveRight()
        {
            // 1. その場で待って (1秒)
            // 2. 右にピッタリに移動 (0.5秒)
            // 3. 完了メッセージを送る
            isMoveNow = true;
            Sequence sq = DOTween.Sequence();
            sq.SetUpdate(true);
            // Moving X to its current value simply holds the card still for 1 s before the 0.5 s
            // slide.
            sq.Append(transform.DOLocalMoveX(transform.localPosition.x, 1f));
            sq.Append(transform.DOLocalMove(tgtPos(stat, pos), 0.5f));

            // 移動完了
            sq.AppendCallback(() => moveClear(this));
            sq.Play();
        }

        void _moveOrJump()
        {
            // 1. 上に移動して縮小して消えるか
            // 2. その場で縮小して消える
            // という２パターン存在する

            isMoveNow = true;
            // The Jump target (147, 133) must be read before stat becomes Fadeout, because tgtPos
            // depends on stat.
            Vector3 midPos = tgtPos(stat, pos);
            stat = Stat.Fadeout;
            Vector3 lastPos = tgtPos(stat, pos);
            // A zero x means no button target was found, so the card shrinks and fades where it is
            // instead of flying up.
            if (lastPos.x != 0)  // 1. 上に移動して縮小して消える場合
            {
                Sequence sq = DOTween.Sequence();

                // 表示カラー
                string color = IngameScene.Instance.ralmerexColor[kouka_id];
                // The colour letter picks the ease preset: "g" uses 0, "r" and "n" use 1, and any
                // other letter uses 2.
                int index     = (color == "g")?(0):((color == "r" || color == "n")?(1):(2));
                IngameScene.RalmerexEaseSetting hes = IngameScene.Instance.ralmerexEaseSetting[index];
                NotEditor.Debug.Log("ralmerex color = " + color + ", easeMem = " + index);
                {
                    float time1     = hes.time1;
                    sq.Append(transform.DOLocalMove(midPos, time1).SetEase(hes.ease1));
                    sq.Join(transform.DOScale(2, time1));
                }
                {
                    float timew     = hes.timew;
                    // Moving to midPos while already there acts as a pause of timew seconds.
                    sq.Append(transform.DOLocalMove(midPos, timew));
                }
                {
                    float time2     = hes.time2;
                    sq.Append(transform.DOLocalMove(lastPos, time2).SetEase(hes.ease2));
                    sq.Join(transform.DOScale(0.3f, time2).SetEase(Ease.InQuint));
                    // The alpha tween drives the field that Update copies to every sprite, so the
                    // card fades with the shrink.
                    sq.Join(DOTween.To(() => alpha, x => alpha = x, 0, time2).SetEase(Ease.InQuint));  // サボらないように注意
                }

                // 移動完了
                sq.AppendCallback(() => moveClear(this));

                // fade も含めて、終了
                sq.AppendCallback(() => moveEnd(this));
            }
            else  // 2. その場で縮小して消える場合
            {
                Sequence sq = DOTween.Sequence();
                {
                    // Both tweens are joined, so they run together for 1.2 s.
                    sq.Join(transform.DOScale(0.3f, 1.2f));
                    sq.Join(DOTween.To(() => alpha, x => alpha = x, 0, 1.2f));  // サボらないように注意
                }

                // 移動完了
                sq.AppendCallback(() => moveClear(this));

                // fade も含めて、終了
                sq.AppendCallback(() => moveEnd(this));
            }
        }

        TweenCallback moveClear(RalmerexOne own)
        {
            // Whichever card finishes a move at position 0 becomes RalmerexMove's front card; the
            // returned value is discarded by the AppendCallback lambdas.
            if (pos == 0)
            {
                ralmerexMove.ralmerexInSlot = this;
            }
            if (ralmerexMove != null)
            {
                if (ralmerexMove.reloadCou > 0)
                {
                    // reloadCou is decremented on every completed move, and isReload is cleared
                    // when it reaches 0.
                    if (--ralmerexMove.reloadCou == 0)
                    {
                        ralmerexMove.isReload = false;
                        NotEditor.Debug.Log("★★★★★ リロード終了 ★★★★★");
                    }
                }
            }
            isMoveNow = false;
            return null;
        }

        TweenCallback moveEnd(RalmerexOne own)
        {
            // End is the state RalmerexMove.Update checks on the last slot to restart the row.
            this.stat = Stat.End;
            return null;
        }
    }
}
