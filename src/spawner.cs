/*
 * Lets players join from the menu by pressing any bound button. A raw input-event listener hands
 * each press to OnButtonPressed. That method finds the binding and control scheme matching the
 * pressed control, spawns a paired player with that scheme and device, and assigns it a unique
 * colour from manager.colorsavailable. The scene-load handler re-enables joining only in scene 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using System;
using System.Linq;

public class spawner : MonoBehaviour
{
    [SerializeField] private GameObject player;
    [SerializeField] private PlayerInput input;
    [SerializeField] private InputActionAsset inputactions;
    [SerializeField] private Color[] colors;

    private IDisposable listener;
    private GameObject playbutton;
    bool menu = true;

    void Start()
    {
        // The colour pool is refilled only when nobody has joined, so colours already taken stay
        // out.
        if (manager.players == 0)
        {
            manager.colorsavailable = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7 };
        }

        // Listening to raw input events catches presses from devices that no PlayerInput owns yet.
        listener = InputSystem.onEvent
            .Where(e => e.HasButtonPress())
            .Call(eventPtr =>
            {
                foreach (var button in eventPtr.GetAllButtonPresses())
                {
                    OnButtonPressed(button);
                }
            });

        SceneManager.sceneLoaded += OnSceneWasChanged;
        playbutton = GameObject.FindGameObjectWithTag("playbutton");
    }

    private void OnButtonPressed(InputControl button)
    {
        if (!menu || playbutton.GetComponent<playbutton>().intutorial)
        {
            return;
        }

        var device = button.device;

        // A paired gamepad can't join twice. Keyboards pass, because several schemes can share one
        // keyboard.
        if (device is not Keyboard && PlayerInput.FindFirstPairedToDevice(device) != null)
        {
            return;
        }

        foreach (var map in player.GetComponentInChildren<PlayerInput>().actions.actionMaps)
        {
            foreach (var binding in map.bindings)
            {
                if (InputControlPath.TryFindControl(device, binding.effectivePath) == button)
                {
                    // The binding's group decides which scheme the new player gets, so different
                    // keys on one keyboard map to different schemes.
                    var controlScheme = inputactions.controlSchemes.FirstOrDefault(c =>
                            InputBinding.MaskByGroup(c.bindingGroup).Matches(binding));
                    if (controlScheme == default)
                    {
                        continue;
                    }

                    // A keyboard scheme already in use is skipped, and the search continues with
                    // other bindings.
                    if (device is Keyboard && PlayerInput.all.Any(p => p.currentControlScheme == controlScheme.name))
                    {
                        continue;
                    }

                    PlayerInput spawnedplayer = PlayerInput.Instantiate(player, -1, controlScheme.name, -1, device);
                    player script = spawnedplayer.GetComponent<player>();

                    // The upper bound is exclusive, so any index in the pool can be picked.
                    int color = manager.colorsavailable[UnityEngine.Random.Range(0, manager.colorsavailable.Count)];
                    // Removing the drawn index keeps each player's colour unique.
                    manager.colorsavailable.Remove(color);
                    script.playercolor = colors[color];
                    script.colorindex = color;

                    // A joining press on dash is replayed as the new player's first dash.
                    if (binding.action == "dash")
                    {
                        script.OnDash();
                    }

                    playbutton.SendMessage("AddPlayer");
                    return;
                }
            }
        }
    }

    private void OnSceneWasChanged(Scene scene, LoadSceneMode loadSceneMode)
    {
        menu = manager.sceneID == 0;
        if (menu)
        {
            playbutton = GameObject.FindGameObjectWithTag("playbutton");
        }
    }

    private void OnDestroy()
    {
        listener.Dispose();
        SceneManager.sceneLoaded -= OnSceneWasChanged;
    }
}
