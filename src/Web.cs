namespace カブラウザもどき
{
    /// <summary>
    /// Web取得クラスの基底クラス
    /// </summary>
    public class Web
    {
    }
}
