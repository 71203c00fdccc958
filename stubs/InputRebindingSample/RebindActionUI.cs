// Stand-in for the Input System package's "Rebinding UI" sample component (RebindActionUI): shows one binding of
// an action and rebinds it interactively through the stand-in's rebinding operation.
using System;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.Samples.RebindUI
{
    /// <summary>One binding of an action (chosen by bindingId): its label, its display text and its rebind.</summary>
    public class RebindActionUI : MonoBehaviour
    {
        /// <summary>
        /// Unlike the sample, where m_Action and m_BindingId are serialized fields set in the
        /// Inspector, these fields are plain private ones, so they can be set only through the
        /// properties below.
        /// </summary>
        InputActionReference m_Action;
        string m_BindingId;
        Text m_ActionLabel;
        Text m_BindingText;
        InputActionRebindingExtensions.RebindingOperation m_RebindOperation;

        public GameObject rebindOverlay;
        public Text rebindPrompt;

        public InputActionReference actionReference { get { return m_Action; } set { m_Action = value; UpdateActionLabel(); UpdateBindingDisplay(); } }
        public string bindingId { get { return m_BindingId; } set { m_BindingId = value; UpdateBindingDisplay(); } }
        public Text actionLabel { get { return m_ActionLabel; } set { m_ActionLabel = value; UpdateActionLabel(); } }
        public Text bindingText { get { return m_BindingText; } set { m_BindingText = value; UpdateBindingDisplay(); } }

        bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
        {
            action = m_Action != null ? m_Action.action : null;
            bindingIndex = -1;
            if (action == null || string.IsNullOrEmpty(m_BindingId)) return false;
            for (int i = 0; i < action.bindings.Count; i++)
                if (action.bindings[i].id.ToString() == m_BindingId) bindingIndex = i;
            return bindingIndex >= 0;
        }

        void UpdateActionLabel()
        {
            // When there is no action, this stub leaves the label's text as it was, where the
            // sample clears it to an empty string.
            if (m_ActionLabel != null && m_Action != null && m_Action.action != null) m_ActionLabel.text = m_Action.action.name;
        }

        public void UpdateBindingDisplay()
        {
            if (m_BindingText == null) return;
            InputAction action;
            int bindingIndex;
            // If the action or binding cannot be resolved, this stub leaves the text unchanged,
            // where the sample writes an empty string; this stub also passes no display-string
            // options and raises no update-binding event.
            if (ResolveActionAndBinding(out action, out bindingIndex)) m_BindingText.text = action.GetBindingDisplayString(bindingIndex);
        }

        /// <summary>Drops the binding's override (for a composite, its parts' overrides).</summary>
        public void ResetToDefault()
        {
            InputAction action;
            int bindingIndex;
            if (!ResolveActionAndBinding(out action, out bindingIndex)) return;
            if (action.bindings[bindingIndex].isComposite)
            {
                for (int i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; i++)
                    action.RemoveBindingOverride(i);
            }
            else
            {
                action.RemoveBindingOverride(bindingIndex);
            }
            UpdateBindingDisplay();
        }

        /// <summary>Waits for the next key or button; a composite is rebound part after part.</summary>
        public void StartInteractiveRebind()
        {
            InputAction action;
            int bindingIndex;
            if (!ResolveActionAndBinding(out action, out bindingIndex)) return;
            if (action.bindings[bindingIndex].isComposite)
            {
                if (bindingIndex + 1 < action.bindings.Count && action.bindings[bindingIndex + 1].isPartOfComposite)
                    PerformInteractiveRebind(action, bindingIndex + 1, true);
            }
            else
            {
                PerformInteractiveRebind(action, bindingIndex, false);
            }
        }

        void PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts)
        {
            m_RebindOperation?.Cancel();
            action.Disable();

            Action<InputActionRebindingExtensions.RebindingOperation> finish = operation =>
            {
                if (rebindOverlay != null) rebindOverlay.SetActive(false);
                UpdateBindingDisplay();
                m_RebindOperation?.Dispose();
                m_RebindOperation = null;
            };
            m_RebindOperation = action.PerformInteractiveRebinding(bindingIndex)
                .WithControlsExcluding("<Mouse>/position")
                .WithControlsExcluding("<Mouse>/delta")
                .WithCancelingThrough("<Keyboard>/escape")
                .OnCancel(operation =>
                {
                    finish(operation);
                    action.Enable();
                })
                .OnComplete(operation =>
                {
                    finish(operation);
                    int next = bindingIndex + 1;
                    if (allCompositeParts && next < action.bindings.Count && action.bindings[next].isPartOfComposite)
                        PerformInteractiveRebind(action, next, true);
                    else
                        action.Enable();
                });

            string part = action.bindings[bindingIndex].isPartOfComposite ? "Binding '" + action.bindings[bindingIndex].name + "'. " : "";
            if (rebindOverlay != null) rebindOverlay.SetActive(true);
            if (rebindPrompt != null) rebindPrompt.text = part + "Waiting for input...";
            if (m_BindingText != null) m_BindingText.text = "<Waiting...>";
            m_RebindOperation.Start();
        }

        void OnEnable() { InputSystem.onActionChange += OnActionChange; }

        void OnDisable()
        {
            m_RebindOperation?.Dispose();
            m_RebindOperation = null;
            InputSystem.onActionChange -= OnActionChange;
        }

        void OnActionChange(object obj, InputActionChange change)
        {
            InputAction action = m_Action != null ? m_Action.action : null;
            if (change == InputActionChange.BoundControlsChanged && action != null && (obj == action || obj == action.actionMap || ReferenceEquals(obj, action.actionMap?.asset)))
                UpdateBindingDisplay();
        }
    }
}
