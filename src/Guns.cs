using UnityEngine;
using UnityEngine.EventSystems;
using System;
using EasyButtons;
    /// <summary>
    /// Создаем в редакторе объект файла сложной пушки Guns
    /// перетаскиваем в него объекты пуши на сцене, 
    /// тем самым корректируем параметры пуль, типов, выстрелов
    /// </summary>

    [CreateAssetMenu(menuName = "Game/Guns")]
    public class Guns : ScriptableObject
    {
        [Header("Array transfer")]
        [SerializeField]int from;
        [SerializeField]int to;

        [Space(20)]
        [Header("GUNS")]
        public GunSettings[] guns;

        [Button(EasyButtons.ButtonMode.AlwaysEnabled)]
        public void Transfer()
        {
           GunSettings temp = guns[to];
           guns[to]= guns[from];
           guns[from] = temp;
        }

        public enum GunType
        { 
            Undefined,
            Pistol,
            Uzi,
            Revolver,
            Shotgun,
            Myskete
        }

    }
    [Serializable]
    public class GunSettings
    {      
        public Gun gun; //скрипт пуши
        public Texture shadow; //текстура тени
        public string name; //имя пуши

        public int shootForce; //сила отдачи
        public int bullets; //патронов в рулетке
        public float shootSpeed; //скорость выстрела
        public Vector2 shotVector;//куда выстреливается пуля
        public int globalIndex; //глобальный индекс типа пуши
        public int buyCost; //цена в магазине
        public GameObject bolid; //выстрелива4емый болид
    }
