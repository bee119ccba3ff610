using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Меню паузы: затемнение картинки, смена курсора, сохранение состояния.
/// </summary>
public class PauseMenu : MonoBehaviour
{
    [Header("=== UI ССЫЛКИ ===")]
    [Tooltip("Весь объект меню паузы (Panel)")]
    [SerializeField] private GameObject pauseMenuUI;

    [Tooltip("Черный фон для затемнения (Image)")]
    [SerializeField] private Image darkBackground;

    [Header("=== НАСТРОЙКИ ===")]
    [SerializeField] private string mainMenuScene = "MainMenu";
    [SerializeField] private KeyCode pauseKey = KeyCode.Escape;

    private bool isPaused = false;

    // Прежнее состояние курсора (заблокирован/не заблокирован)
    private CursorLockMode previousLockMode;
    private bool previousCursorVisible;

    void Start()
    {
        // При старте убедимся, что меню скрыто
        if (pauseMenuUI) pauseMenuUI.SetActive(false);
        if (darkBackground) darkBackground.gameObject.SetActive(false);

        isPaused = false;
        Time.timeScale = 1f;
    }

    void Update()
    {
        // Проверяем нажатие ESC
        if (!isPaused && Input.GetKeyDown(pauseKey))
        {
            PauseGame();
        }
    }

    /// <summary>
    /// Ставит игру на паузу
    /// </summary>
    public void PauseGame()
    {
        isPaused = true;

        // 1. Запоминаем, в каком состоянии был курсор (например, Locked для FPS)
        previousLockMode = Cursor.lockState;
        previousCursorVisible = Cursor.visible;

        // 2. Разблокируем курсор и показываем его
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // 3. Замораживаем время
        Time.timeScale = 0f;

        // 4. Включаем UI
        if (darkBackground) darkBackground.gameObject.SetActive(true);
        if (pauseMenuUI) pauseMenuUI.SetActive(true);
    }

    /// <summary>
    /// Продолжает игру
    /// </summary>
    public void ResumeGame()
    {
        isPaused = false;

        // 1. Запускаем время
        Time.timeScale = 1f;

        // 2. Выключаем UI
        if (pauseMenuUI) pauseMenuUI.SetActive(false);
        if (darkBackground) darkBackground.gameObject.SetActive(false);

        // 3. Возвращаем курсор (Скрыть и Заблокировать для управления мышкой)
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// Рестарт текущего уровня
    /// </summary>
    public void RestartLevel()
    {
        // timeScale persists across scene loads, so a scene loaded from pause would start frozen
        // without this reset.
        Time.timeScale = 1f; // Обязательно вернуть время перед загрузкой сцены
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Выход в главное меню
    /// </summary>
    public void LoadMainMenu()
    {
        Time.timeScale = 1f; // Обязательно вернуть время перед загрузкой сцены
        SceneManager.LoadScene(mainMenuScene);
    }

    /// <summary>
    /// Выход из игры полностью
    /// </summary>
    public void QuitGame()
    {
        Debug.Log("QUIT GAME");
        // Application.Quit does nothing in the editor; the log shows the call was made.
        Application.Quit();
    }
}
