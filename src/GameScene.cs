using UnityEngine;

/*! \brief Base Game scene use for Game and Dialog classes */
public class GameScene
{
    /*! Destroy the scene : VIRTUAL METHOD */
    public virtual void Destroy()
    {
    }

    /*! Call each game or dialog's frame : VIRTUAL METHOD */
    public virtual void Update()
    {
    }

    /*! Update Dialog */
    public virtual void UpdateDialog()
    {
    }

    /*! Call Game.Pause : VIRTUAL METHOD */
	public virtual void Pause(bool bPause = true)
    {
    }

    /*! Call a random Quizz */
    public virtual bool Quizz()
    {
        return false;
    }

    /*! AAM return false, only Pill return true */
    public virtual bool PillAdministration()
    {
        return false;
    }

    /*! AAM does nothing, Pill results the game over or not */
    public virtual void CheckLevelOver(float fGoodCellsAvgHp, bool bWin)
    {
    }

    /*! Read a quizz answer and return wherer or not the answer is the good one. 
     * Pass it by reference too */
    public virtual bool QuizzAnswer(int nAnswer, ref int nRightAnswer)
    {
        return false;
    }

    /*! Reset the quizz */
    public virtual void QuizzEnd()
    {
    }

    /*! AAM does nothing, Called when a bad cell die */
    public virtual void IncrementNumBadCells()
    {
    }

    /*! AAM does nothing, Called when a good cell die */
    public virtual void IncrementNumGoodCells()
    {
    }

    /*! Return AAM's result for vulnerability cursor opacity calculation */
    public virtual float GetVulnerabilityOpacity(float fValue)
    {
        return -1.0f;
    }

    /*! Return AAM's result for vulnerability cursor size calculation */
    public virtual float GetVulnerabilitySize(float fValue)
    {
        return -1.0f;
    }

    /*! AAM returns -1.0 */
    public virtual float GameTime
    {
        get
        {
            return -1.0f;
        }
    }

    /*! AAM returns -1.0 */
    public virtual float RealGameTime
    {
        get
        {
            return -1.0f;
        }
    }

    /*! AAM returns -1 */
    public virtual int NumGoodCells
    {
        get
        {
            return -1;
        }
    }

    /*! AAM returns -1 */
    public virtual int NumBadCells
    {
        get
        {
            return -1;
        }
    }

    /*! AAM returns -1 */
    public virtual float Helmet
    {
        get
        {
            return -1.0f;
        }
    }

    /*! AAM returns -1 */
    public virtual float Shield
    {
        get
        {
            return -1.0f;
        }
    }

    /*! AAM returns false */
    public virtual bool IsQuizzActive
    {
        get
        {
            return false;
        }
    }

    /*! AAM returns false */
    public virtual bool IsPillAdministrationPossible
    {
        get
        {
            return false;
        }
    }

    /*! AAM does nothing */
    public virtual void FadeBGMVolume(bool bFade)
    {
    }

    /*! AAM returns false */
    public virtual bool IsPaused()
    {
        return false;
    }
}
