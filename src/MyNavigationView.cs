/*
 * Draws a single highlight bar beside the selected item of a ListBox and slides it to a new item
 * with a stretch-and-shrink animation when the selection changes. OnApplyTemplate finds the
 * ScrollViewer and the highlight Rectangle in the template, fixes the bar height and hides the
 * bar. OnLoaded places the bar with no animation, and each later selection change is sent through
 * the dispatcher to the animated path. Both paths take the bar's Y from the selected item's rank
 * among visible containers, a fixed 40-unit row height and the current scroll offset. _oldY and
 * _hasPreviousSelection carry the last position between calls so the next animation knows where to
 * start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace FireBird_Config_Tool
{
    /// <summary>
    /// A ListBox whose default style key points at its own type, so its look comes from a style
    /// keyed by MyNavigationView and not from the plain ListBox style.
    /// </summary>
    public class MyNavigationView : ListBox
    {
        #region 依存関係プロパティ

        /// <summary>
        /// The brush properties below only register defaults and expose getters and setters in this
        /// class; a style or a local value decides where each brush is drawn.
        /// </summary>
        public static readonly DependencyProperty NavigationBackgroundProperty =
            DependencyProperty.Register(nameof(NavigationBackground), typeof(Brush), typeof(MyNavigationView),
                new FrameworkPropertyMetadata(Brushes.White));

        public static readonly DependencyProperty NavigationForegroundProperty =
            DependencyProperty.Register(nameof(NavigationForeground), typeof(Brush), typeof(MyNavigationView),
                new FrameworkPropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty SelectedForegroundProperty =
            DependencyProperty.Register(nameof(SelectedForeground), typeof(Brush), typeof(MyNavigationView),
                new FrameworkPropertyMetadata(Brushes.White));

        public static readonly DependencyProperty SelectedIndicatorBrushProperty =
            DependencyProperty.Register(nameof(SelectedIndicatorBrush), typeof(Brush), typeof(MyNavigationView),
                new FrameworkPropertyMetadata(Brushes.Blue));

        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.Register(nameof(MouseOverBackground), typeof(Brush), typeof(MyNavigationView),
                new FrameworkPropertyMetadata(Brushes.LightGray));

        public static readonly DependencyProperty MouseDownBackgroundProperty =
            DependencyProperty.Register(nameof(MouseDownBackground), typeof(Brush), typeof(MyNavigationView),
                new FrameworkPropertyMetadata(Brushes.Gray));

        #endregion

        #region 外部公開プロパティ

        public Brush NavigationBackground
        {
            get => (Brush)GetValue(NavigationBackgroundProperty);
            set => SetValue(NavigationBackgroundProperty, value);
        }

        public Brush NavigationForeground
        {
            get => (Brush)GetValue(NavigationForegroundProperty);
            set => SetValue(NavigationForegroundProperty, value);
        }

        public Brush SelectedForeground
        {
            get => (Brush)GetValue(SelectedForegroundProperty);
            set => SetValue(SelectedForegroundProperty, value);
        }

        public Brush SelectedIndicatorBrush
        {
            get => (Brush)GetValue(SelectedIndicatorBrushProperty);
            set => SetValue(SelectedIndicatorBrushProperty, value);
        }

        public Brush MouseOverBackground
        {
            get => (Brush)GetValue(MouseOverBackgroundProperty);
            set => SetValue(MouseOverBackgroundProperty, value);
        }

        public Brush MouseDownBackground
        {
            get => (Brush)GetValue(MouseDownBackgroundProperty);
            set => SetValue(MouseDownBackgroundProperty, value);
        }

        #endregion

        /// <summary>
        /// Its VerticalOffset is subtracted from every computed Y, so the bar lines up with rows
        /// after scrolling.
        /// </summary>
        private ScrollViewer _scrollViewer;
        private Rectangle _highlightRect;
        /// <summary>
        /// Holds the bar's vertical position; the animations reach it through the Rectangle's
        /// RenderTransform, so it must remain a TranslateTransform set on that Rectangle.
        /// </summary>
        private TranslateTransform _highlightTransform;

        /// <summary>
        /// These values are fixed, not measured from containers, so the bar lines up only while
        /// each row is really 40 units tall; CENTER_OFFSET is a literal and must be changed by hand
        /// along with either height.
        /// </summary>
        private const double BAR_HEIGHT = 24.0;
        private const double ITEM_HEIGHT = 40.0;
        private const double CENTER_OFFSET = 8.0; // (40 - 24) / 2
        /// <summary>
        /// Y of the bar after the last placement, at the scroll offset of that moment; it is the
        /// start point of the next animation.
        /// </summary>
        private double _oldY;
        /// <summary>
        /// Cleared again in OnApplyTemplate, so a newly applied template places its bar without
        /// animation.
        /// </summary>
        private bool _hasPreviousSelection = false; // 初回はアニメ無しで配置

        static MyNavigationView()
        {
            // Without this override the control would keep ListBox's default style key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MyNavigationView),
                new FrameworkPropertyMetadata(typeof(MyNavigationView)));
        }

        /// <summary>
        /// Both handlers are attached for the control's whole life; the Loaded handler covers an
        /// item that is already selected before any SelectionChanged fires.
        /// </summary>
        public MyNavigationView()
        {
            // 選択変更時イベントを登録
            SelectionChanged += OnSelectionChanged;
            // ロード後にも初期ハイライト位置をセット
            Loaded += OnLoaded;
        }

        /// <summary>
        /// If the "ScrollViewer" or "PART_ContentGrid" part is missing, the fields stay null and
        /// both update methods return early, so no bar is ever shown.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // テンプレート内の ScrollViewer と Panel, Rectangle を取得
            _scrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;
            var panel = GetTemplateChild("PART_ContentGrid") as Panel;
            if (panel != null)
            {
                // The Rectangle is searched by name in the logical tree under the panel, not
                // fetched with GetTemplateChild.
                _highlightRect = LogicalTreeHelper.FindLogicalNode(panel, "PART_Highlight") as Rectangle;
                if (_highlightRect != null)
                {
                    // Fixed here at 24 so the immediate path starts from the resting height.
                    _highlightRect.Height = BAR_HEIGHT;
                    _highlightRect.Visibility = Visibility.Collapsed;
                    // Reuses a TranslateTransform that the template already set, or installs a new
                    // one, because the animation property path expects one.
                    _highlightTransform = _highlightRect.RenderTransform as TranslateTransform;
                    if (_highlightTransform == null)
                    {
                        _highlightTransform = new TranslateTransform(0, 0);
                        _highlightRect.RenderTransform = _highlightTransform;
                    }
                }
            }

            // Forces the next selection change after a template change to place the bar directly
            // instead of animating from a stale position.
            _hasPreviousSelection = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Uses the immediate path because there is no earlier position to animate from.
            UpdateHighlightPositionImmediate();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // レイアウト確定前に高さが不正なため、Dispatcher.BeginInvoke で遅延させる
            this.Dispatcher.BeginInvoke(new Action(UpdateHighlightPositionWithAnimation), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        // 可視（Visibility == Visible）なアイテムの中での位置（0, 1, 2,...）を取得する
        private int GetVisibleIndexOf(object item)
        {
            // Counts only items that have a generated container whose Visibility is Visible; items
            // without a container are skipped like collapsed ones. Example: A visible, B
            // collapsed, C visible, selecting C returns 1, which later gives Y = 1*40 + 8 = 48
            // before the scroll offset is subtracted. Returns -1 when the item is not found among
            // visible containers.
            int visibleIndex = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                var container = ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (container != null && container.Visibility == Visibility.Visible)
                {
                    // object == compares references here, so the first visible item that is the
                    // same instance matches.
                    if (Items[i] == item)
                        return visibleIndex;
                    visibleIndex++;
                }
            }
            return -1;
        }

        // 初期表示などアニメ無しで即時配置
        private void UpdateHighlightPositionImmediate()
        {
            // Both template parts are needed: one for the offset and one to move.
            if (_highlightRect == null || _scrollViewer == null)
                return;

            // With no selection the bar is hidden instead of being left on the old row.
            if (SelectedItem == null)
            {
                _highlightRect.Visibility = Visibility.Collapsed;
                return;
            }

            // 可視アイテム間で何個目か
            int visibleIndex = GetVisibleIndexOf(SelectedItem);
            // Also hidden when the selected item's container is collapsed or not generated.
            if (visibleIndex < 0)
            {
                _highlightRect.Visibility = Visibility.Collapsed;
                return;
            }

            double offset = _scrollViewer.VerticalOffset;
            // Example: visibleIndex 2 and scroll offset 30 give 2*40 + 8 - 30 = 58.
            double newY = visibleIndex * ITEM_HEIGHT + CENTER_OFFSET - offset;

            _highlightRect.Visibility = Visibility.Visible;
            _highlightTransform.Y = newY;
            _oldY = newY;
            // From here on, selection changes animate from _oldY.
            _hasPreviousSelection = true;
        }

        // アイテム選択が変わったとき
        // ・初回は伸縮アニメ無しで最終位置
        // ・2回目以降は伸縮アニメーション
        private void UpdateHighlightPositionWithAnimation()
        {
            // Same guards as the immediate path, because this runs from the dispatcher and may
            // fire before a template is applied.
            if (_highlightRect == null || _scrollViewer == null)
                return;

            if (SelectedItem == null)
            {
                _highlightRect.Visibility = Visibility.Collapsed;
                return;
            }

            int visibleIndex = GetVisibleIndexOf(SelectedItem);
            if (visibleIndex < 0)
            {
                _highlightRect.Visibility = Visibility.Collapsed;
                return;
            }

            double offset = _scrollViewer.VerticalOffset;
            double newY = visibleIndex * ITEM_HEIGHT + CENTER_OFFSET - offset;

            // 初回だけはアニメ無しで最終位置に配置する
            if (!_hasPreviousSelection)
            {
                
                // Reached when the first selection arrives before OnLoaded has placed the bar, or
                // after a template change.
                _highlightRect.Visibility = Visibility.Visible;
                //枠を新しい位置に配置
                _highlightTransform.Y = newY;
                _oldY = newY;
                _hasPreviousSelection = true;
                return;
            }

            // 2回目以降 → 伸縮アニメ
            AnimateHighlightBarStretch(_oldY, newY);
            // Updated as soon as the storyboard starts, so a quick second change animates from
            // this target and not from the bar's position in mid-motion.
            _oldY = newY;
        }

        // Height と Translate.Y のアニメーションで伸縮効果を実装
        private void AnimateHighlightBarStretch(double oldY, double newY)
        {
            // Made visible first so an earlier collapse from a null or hidden selection does not
            // hide the animation.
            _highlightRect.Visibility = Visibility.Visible;
            _highlightRect.Height = BAR_HEIGHT; // ベースの高さは常に 24

            // A new storyboard is built for every change, with all its animations targeting the
            // same Rectangle.
            Storyboard sb = new Storyboard();

            // Equal positions fall into the upward branch, where every animation has zero
            // distance.
            if (oldY < newY)
            {
                // **【下方向】**
                // 1) TranslateTransform.Y を旧位置 (oldY) にセット
                _highlightTransform.Y = oldY;

                // 2) Height: 24 → 24 + 移動量（旧位置から下に伸びる）
                var expandAnim = new DoubleAnimation
                {
                    From = BAR_HEIGHT,
                    To = BAR_HEIGHT + (newY - oldY),
                    Duration = TimeSpan.FromSeconds(0.075),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                // Downward step one: the top stays at oldY for 0.075 s while the bottom grows
                // toward the new row. Example: oldY 8, newY 88 gives height 24 to 104, so the
                // bottom reaches 112 = 88 + 24.
                Storyboard.SetTarget(expandAnim, _highlightRect);
                Storyboard.SetTargetProperty(expandAnim, new PropertyPath(Rectangle.HeightProperty));
                sb.Children.Add(expandAnim);

                // 3) Height: (24 + 移動量) → 24 に戻す間、Translate.Y を oldY → newY へ移動
                var contractAnim = new DoubleAnimation
                {
                    From = BAR_HEIGHT + (newY - oldY),
                    To = BAR_HEIGHT,
                    BeginTime = TimeSpan.FromSeconds(0.075),
                    Duration = TimeSpan.FromSeconds(0.150),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                // Starts at 0.075 s, exactly when the growth ends, so Height runs on without a
                // jump from 104 back to 24 over 0.15 s.
                Storyboard.SetTarget(contractAnim, _highlightRect);
                Storyboard.SetTargetProperty(contractAnim, new PropertyPath(Rectangle.HeightProperty));
                sb.Children.Add(contractAnim);

                // Y移動（上→下）
                var moveAnim = new DoubleAnimation
                {
                    From = oldY,
                    To = newY,
                    BeginTime = TimeSpan.FromSeconds(0.075),
                    Duration = TimeSpan.FromSeconds(0.150),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                // Runs over the same 0.15 s window and with the same easing as the shrink, so the
                // bottom stays at 112 while the top slides from 8 to 88.
                Storyboard.SetTarget(moveAnim, _highlightRect);
                Storyboard.SetTargetProperty(moveAnim,
                    new PropertyPath("(Rectangle.RenderTransform).(TranslateTransform.Y)"));
                sb.Children.Add(moveAnim);
            }
            else
            {
                // **【上方向】**

                // 1) Height: 24 → 24 + 移動量
                var expandAnim = new DoubleAnimation
                {
                    From = BAR_HEIGHT,
                    To = BAR_HEIGHT + (oldY - newY),
                    Duration = TimeSpan.FromSeconds(0.075),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                // Upward step one runs together with the Y move below: same 0.075 s and easing.
                // Example: oldY 88, newY 8 gives Y = 88 - 80e and height = 24 + 80e, so the bottom
                // stays at 112 while the top rises.
                Storyboard.SetTarget(expandAnim, _highlightRect);
                Storyboard.SetTargetProperty(expandAnim, new PropertyPath(Rectangle.HeightProperty));
                sb.Children.Add(expandAnim);

                // 2) Height: (24 + 移動量) → 24 に戻す
                var contractAnim = new DoubleAnimation
                {
                    From = BAR_HEIGHT + (oldY - newY),
                    To = BAR_HEIGHT,
                    BeginTime = TimeSpan.FromSeconds(0.075),
                    Duration = TimeSpan.FromSeconds(0.150),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                // After 0.075 s the height shrinks from 104 to 24 over 0.15 s, pulling the bottom
                // up to 32 and leaving the bar on the new row.
                Storyboard.SetTarget(contractAnim, _highlightRect);
                Storyboard.SetTargetProperty(contractAnim, new PropertyPath(Rectangle.HeightProperty));
                sb.Children.Add(contractAnim);

                // Y移動（oldY → newY）
                var moveAnim = new DoubleAnimation
                {
                    From = oldY,
                    To = newY,
                    Duration = TimeSpan.FromSeconds(0.075),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                // Unlike the downward case, this move has no BeginTime, so the top reaches newY
                // during the growth phase.
                Storyboard.SetTarget(moveAnim, _highlightRect);
                Storyboard.SetTargetProperty(moveAnim,
                    new PropertyPath("(Rectangle.RenderTransform).(TranslateTransform.Y)"));
                sb.Children.Add(moveAnim);
            }

            // All three animations start together; BeginTime alone staggers them.
            sb.Begin();
        }
    }
}
