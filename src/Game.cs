/*
 * Runs a Reversi game on a drawing. Init builds and draws the board and the score panel. Play then
 * alternates turns between the human, who picks an empty hatch cell at an editor prompt, and the
 * computer, until neither side can move or the human cancels. Move checks and flips both go
 * through CanDo, which sums CheckDirection over the eight directions: with dostep false it only
 * counts captures, and with dostep true it also turns the captured pieces. The score panel is
 * refreshed before every turn and once more when the game ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using HostMgd.ApplicationServices;

namespace HostMgdReversi
{
  /// <summary>
  /// Play reacts only to Cancel; Ok and Unable both hand the turn to the other side.
  /// </summary>
  internal enum TurnResult
  {
    Ok,
    Cancel,
    Unable
  }

  internal enum ePlayer
  {
    /// <summary>
    /// Human is 0, so a new Game, whose currPlayer is never set, starts with the human's turn.
    /// Empty marks free cells and, as currPlayer, a finished game.
    /// </summary>
    PC = -1,
    Human = 0,
    Empty = 1
  }

  /// <summary>
  /// Up/Down and Left/Right are combined to make the four diagonals; CheckDirection turns each flag
  /// into a row or column step.
  /// </summary>
  [Flags]
  internal enum eDirection
  {
    Up = 1,
    Down = 2,
    Left = 4,
    Right = 8
  }

  internal class Game
  {
    private Desk gamedesk = new Desk();
    private ScorePanel panel = new ScorePanel();
    private ePlayer currPlayer;

    public void Init()
    {
      gamedesk = new Desk();
      gamedesk.Init();
      gamedesk.DrawDesk();

      panel = new ScorePanel();
      panel.Init();
      panel.DrawPanel();
    }

    public void Play()
    {
      // A side that cannot move still gets its turn, which returns Unable, so play passes to the
      // other side. The loop ends only when neither side can move or the human cancels.
      while (CanMove(ePlayer.Human) || CanMove(ePlayer.PC))
      {
        DrawScore();

        if (currPlayer == ePlayer.Human)
        {
          if (PlayerTurn() == TurnResult.Cancel)
          {
            break;
          }
        }
        else
        {
          AITurn();
        }
        currPlayer = currPlayer == ePlayer.Human ? ePlayer.PC : ePlayer.Human;
      }
      // Empty makes DrawScore show the final result instead of whose move it is.
      currPlayer = ePlayer.Empty;
      DrawScore();
    }

    private ObjectId WaitPlayerAction()
    {
      Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
      ObjectId hatchId = ObjectId.Null;
      PromptEntityOptions peo = new PromptEntityOptions("Your move. Select cell");
      peo.SetRejectMessage("\nYou should select cell only.");
      peo.AddAllowedClass(typeof(Hatch), false);
      while (hatchId == ObjectId.Null)
      {
        PromptEntityResult res = ed.GetEntity(peo);

        // Any status other than OK, such as Escape, returns Null, and PlayerTurn treats that as
        // Cancel.
        if (res.Status != PromptStatus.OK)
        {
          return ObjectId.Null;
        }

        // A busy cell or a hatch that is no board cell is ignored and the prompt repeats, so only
        // an empty cell or a prompt that does not end OK leaves this loop.
        if (gamedesk.GameDesc.TryGetValue(res.ObjectId, out Piece cell) && !cell.IsBusy)
        {
          hatchId = res.ObjectId;
        }
      }

      return hatchId;
    }

    private TurnResult PlayerTurn()
    {
      if (!CanMove(ePlayer.Human))
      {
        return TurnResult.Unable;
      }

      bool good = false;
      while (!good)
      {
        ObjectId hatchId = WaitPlayerAction();
        if (hatchId == ObjectId.Null)
        {
          return TurnResult.Cancel;
        }

        Piece cell = gamedesk.GameDesc[hatchId];
        // With dostep true, CanDo flips the captured pieces before the new piece is placed. A cell
        // that captures nothing flips nothing, and the prompt repeats.
        if (CanDo(cell.x, cell.y, currPlayer, true) > 0)
        {
          gamedesk.CreatePiece(cell.x, cell.y, currPlayer);
          good = true;
        }
      }
      return TurnResult.Ok;
    }

    private TurnResult AITurn()
    {
      // Cell weight table
      byte[,] table = { {1,8,2,2,2,2,8,1},
                        {8,8,6,5,5,6,8,8},
                        {2,6,4,3,3,4,6,2},
                        {2,5,3,1,1,3,5,2},
                        {2,5,3,1,1,3,5,2},
                        {2,6,4,3,3,4,6,2},
                        {8,8,6,5,5,6,8,8},
                        {1,8,2,2,2,2,8,1}};

      // Keeps the free cells where the PC captures at least one piece, then sorts them by table
      // weight, lowest first. OrderBy is a stable sort, so cells with equal weight keep the
      // descending capture order. For example, a corner (weight 1) capturing one piece beats (0,1)
      // (weight 8) capturing five.
      IEnumerable<Piece> bestway = gamedesk.GameDesc.Values.
                                                      Select(cell => new { cell, count = CanDo(cell.x, cell.y, ePlayer.PC, false) }).
                                                      Where(c => !c.cell.IsBusy && c.count > 0).
                                                      OrderByDescending(c => c.count).
                                                      OrderBy(c => table[c.cell.x, c.cell.y]).
                                                      Select(c => c.cell);

      // bestway is lazy, so Count and ElementAt each rerun the CanDo scan; with dostep false that
      // scan leaves the board unchanged.
      if (bestway.Count() > 0)
      {
        Piece cell = bestway.ElementAt(0);
        // Flips the captured pieces first, then places the PC piece on the chosen cell.
        CanDo(cell.x, cell.y, ePlayer.PC, true);
        gamedesk.CreatePiece(cell.x, cell.y, ePlayer.PC);
        return TurnResult.Ok;
      }
      else
      {
        return TurnResult.Unable;
      }
    }    

    private bool CanMove(ePlayer player)
    {
      // Stops at the first free cell that would capture anything.
      foreach(var piece in gamedesk.GameDesc.Where(c => !c.Value.IsBusy).Select(c => c.Value))
      {
        if(CanDo(piece.x, piece.y, player, false) > 0)
        {
          return true;
        }
      }
      return false;
    }

    private int CanDo(int col, int row, ePlayer player, bool dostep)
    {
      // A busy cell is never a legal move, so it counts 0 and nothing is flipped.
      if (gamedesk.GameDesc_xy[col, row].IsBusy)
      {
        return 0;
      }

      int count = 0;
      ePlayer opponent = player == ePlayer.Human ? ePlayer.PC : ePlayer.Human;

      count += CheckDirection(col, row, eDirection.Up, opponent, dostep);
      count += CheckDirection(col, row, eDirection.Down, opponent, dostep);
      count += CheckDirection(col, row, eDirection.Left, opponent, dostep);
      count += CheckDirection(col, row, eDirection.Right, opponent, dostep);
      count += CheckDirection(col, row, eDirection.Up | eDirection.Left, opponent, dostep);
      count += CheckDirection(col, row, eDirection.Up | eDirection.Right, opponent, dostep);
      count += CheckDirection(col, row, eDirection.Down | eDirection.Left, opponent, dostep);
      count += CheckDirection(col, row, eDirection.Down | eDirection.Right, opponent, dostep);

      return count;
    }

    private int CheckDirection(int x, int y, eDirection direction, ePlayer opponent, bool dostep)
    {
      short stepCol = 0;
      short stepRow = 0;

      // Down lowers the row and Up raises it; a diagonal sets both steps.
      if ((direction & eDirection.Down) == eDirection.Down)
      {
        stepRow--;
      }
      if ((direction & eDirection.Up) == eDirection.Up)
      {
        stepRow++;
      }
      if ((direction & eDirection.Left) == eDirection.Left)
      {
        stepCol--;
      }
      if ((direction & eDirection.Right) == eDirection.Right)
      {
        stepCol++;
      }

      if (stepCol == 0 && stepRow == 0)
      {
        return 0;
      }

      // The mover is whichever side is not opponent.
      ePlayer currentPlayer = opponent == ePlayer.Human ? ePlayer.PC : ePlayer.Human;
      int iCol = x + stepCol;
      int iRow = y + stepRow;
      int checkCount = 0;
      bool good = false;

      while(iCol < 8 && iCol >= 0 && iRow < 8 && iRow >= 0)
      {
        // checkCount is the number of cells strictly between the start and the current cell: the
        // larger of the two distances minus one.
        checkCount = Math.Max(Math.Abs(x - iCol), Math.Abs(y - iRow)) - 1;
        // The walk passes over opponent pieces and succeeds at the first own piece; an empty cell
        // or the board edge ends it without success. For example, going Right from (2,3) over
        // opponents at (3,3) and (4,3) to an own piece at (5,3) gives checkCount 3 - 1 = 2, and
        // both of those cells flip. An own piece right next to the start gives 0.
        if (gamedesk.GameDesc_xy[iCol, iRow].Player == currentPlayer)
        {
          good = true;
          break;
        }
        if (gamedesk.GameDesc_xy[iCol, iRow].Player == ePlayer.Empty)
        {
          break;
        }
        iCol += stepCol;
        iRow += stepRow;
      }

      if (good && dostep)
      {
        for (int i = 1; i <= checkCount; i++)
        {
          gamedesk.GameDesc_xy[x + (i * stepCol), y + (i * stepRow)].Player = currentPlayer;
        }
      }

      return good ? checkCount : 0;
    }

    private int GetCounterCount(ePlayer player)
    {
      return gamedesk.GameDesc.Where(x => x.Value.Player == player).Count();
    }

    private void DrawScore()
    {
      int humanPlayer = GetCounterCount(ePlayer.Human);
      int pcPlayer = GetCounterCount(ePlayer.PC);

      // The human is shown as Blue and the PC as Black.
      panel.BlueScore = humanPlayer.ToString();
      panel.BlackScore = pcPlayer.ToString();

      if (currPlayer != ePlayer.Empty)
      {
        panel.CurrentAction = currPlayer == ePlayer.Human ? "Blue move" : "Black move";
        panel.Leader = humanPlayer > pcPlayer ? "Blue is winning" :
                       humanPlayer < pcPlayer ? "Black is winning" : "Draw for a while";
      }
      else
      {
        panel.CurrentAction = "";
        panel.Leader = humanPlayer > pcPlayer ? "Blue wins" :
                       humanPlayer < pcPlayer ? "Black wins" : "Draw";
      }
    }
  }
}
